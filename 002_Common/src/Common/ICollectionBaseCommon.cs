using System.ComponentModel;

namespace AldaVio.ES.Common
{
    //This inteface specifies items that common between data objects (business entities) and collection classes
    public interface ICollectionBaseCommon
    {
        /// <summary>
        /// Same delegate type as IBindingList.ListChanged, so binding code can subscribe alike.
        /// </summary>
        event ListChangedEventHandler ListChanged;
        bool AllowDelete { get; set; }
        bool AllowEdit { get; set; }
        bool AllowNew { get; set; }
    }
}
