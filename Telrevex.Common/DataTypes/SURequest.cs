/*
 * Holds a request's install action type and an identifier as a plain data object, with a
 * parameterless constructor and read-write properties that XmlSerializer can fill.
 */
using System;

namespace Telrevex.DataTypes
{
    public class SURequest
    {

        private InstallType _installtype;
        private string _id;

        public SURequest()
        {

        }

        /// <summary>
        /// Stores both values as given; a null id is accepted.
        /// </summary>
        public SURequest(InstallType type, String id)
        {
            this._installtype = type;
            this._id = id;
        }
        public InstallType ActionType
        {
            get { return _installtype; }
            set { _installtype = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
    }
}
