using System.Reflection;

namespace DBASampleTool
{
	/// <summary>
	/// Class to store information about CLR procedure.
	/// </summary>
	internal class CLRProcInfo
	{
        public CLRProcInfo(string name, string fullHostedName, string signature, string description, ParameterInfo[] param)
        {
            Name = name;
            FullHostedName = fullHostedName;
            Description = description;
            Signature = signature;
            paramsList = param;
            Checked = true;
        }

        #region Private properties

        private readonly ParameterInfo[] paramsList;

        #endregion

        #region Public properties

        /// <summary>
        /// Name of procedure.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Full hosted name.
        /// </summary>
        public string FullHostedName
        {
            get;
            set;
        }

        /// <summary>
        /// Description of procedure (method).
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Method signature.
        /// </summary>
        public string Signature
        {
            get;
            set;
        }

        /// <summary>
        /// Check status in list.
        /// </summary>
        public bool Checked
        {
            get;
            set;
        }

        public ParameterInfo[] Parameters
        {
            get { return paramsList; }
        }

        #endregion
    }
}
