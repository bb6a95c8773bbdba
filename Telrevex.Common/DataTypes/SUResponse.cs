/*
 * Holds the outcome of an install action: the action type, a response data type, a string payload,
 * and two flags for whether the installer ran and whether it succeeded. It has a parameterless
 * constructor and read-write properties, so XmlSerializer can build it.
 */
using System;

namespace Telrevex.DataTypes
{
    public class SUResponse
    {
        private InstallType _installtype;
        private DataType _type;
        private String _data;
        private bool _isInstallerExecuted;
        private bool _isSuccess;

        public SUResponse()
        {

        }

        /// <summary>
        /// Sets every field except the installer-executed flag, which stays false until
        /// IsInstallerExecuted is assigned.
        /// </summary>
        public SUResponse(InstallType installtype,DataType tp, bool isSuccess, String data)
        {
            _installtype = installtype;
            this._type = tp;
            this._data = data;
            this._isSuccess = isSuccess;
        }

        public InstallType ActionType
        {
            get { return _installtype; }
            set { _installtype = value; }
        }
        public DataType ResponseType
        {
            get { return _type;}
            set { _type = value; }
        }

        public String Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public bool IsInstallerExecuted
        {
            get { return this._isInstallerExecuted; }
            set 
            { 
	             this._isInstallerExecuted = value;   
            }
       }

        public bool IsInstallSuccess
        {
            get { return this._isSuccess; }
            set
            {
                this._isSuccess = value;
            }
        }

    }
}
