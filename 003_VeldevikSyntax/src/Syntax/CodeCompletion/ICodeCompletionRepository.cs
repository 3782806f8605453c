namespace Veldevik.Syntax.CodeCompletion
{
    public interface ICodeCompletionRepository
    {
        /// <summary>Suffix of the image resources' names, "_Dark" for dark themes.</summary>
        string ImagesResourceNameSuffix { get; set; }
    }
}
