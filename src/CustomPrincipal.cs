/*
 * Principal whose user details come from one '|'-separated string, such as the forms ticket
 * UserData built at login. ProcessData splits it into login ID, user name, organisational unit ID
 * and name, user ID, role name and role ID. Several properties expose the same backing fields
 * under two names. Role checks compare against the single role parsed from the data.
 */
using System;
using System.Security.Principal;

namespace Branebex.Common
{
    public class CustomPrincipal : ICustomPrincipal
    {
        private IIdentity iIdentity;
        private string _UserName;

        private string _logingID;
        private Guid? _OU_ID;

        private string _OU_Name;

        private Guid? _UserID;
        public Guid? CurrentRoleID { get; private set; }
        public string CurrentRoleName { get; private set; }

        /// <summary>
        /// Parameterless constructor used when CustomPrincipalFactory creates the type by name and
        /// then calls ProcessData.
        /// </summary>
        public CustomPrincipal()
        {
        }

        public CustomPrincipal(IIdentity id, string data)
        {
            ProcessData(id, data);
        }

        /// <summary>
        /// Needs at least seven fields or indexing throws. Empty GUID fields become null, and
        /// malformed ones make Guid.Parse throw. Example: "u01|User One||Sales||Admin|" gives login
        /// u01, OU_ID null, UserID null and role Admin with no role ID.
        /// </summary>
        public void ProcessData(IIdentity id, string data)
        {
            iIdentity = id;

            var fields = data.Split(new char[] { '|' });
            _logingID = fields[0];
            _UserName = fields[1];
            _OU_ID = string.IsNullOrEmpty(fields[2]) ? null : (Guid?)Guid.Parse(fields[2]);
            _OU_Name = fields[3];
            _UserID = string.IsNullOrEmpty(fields[4]) ? null : (Guid?)Guid.Parse(fields[4]);
            CurrentRoleName = fields[5];
            CurrentRoleID = string.IsNullOrEmpty(fields[6]) ? null : (Guid?)Guid.Parse(fields[6]);
        }

        public Guid? UserID
        {
            get { return _UserID; }
        }

        /// <summary>
        /// Interface view of the user ID maps a missing ID to Guid.Empty; its setter writes the
        /// same field as the nullable UserID.
        /// </summary>
        Guid ICustomPrincipal.UserID
        {
            get { return _UserID ?? Guid.Empty; }
            set { _UserID = value; }
        }

        public string LoginID
        {
            get { return _logingID; }
            set { _logingID = value; }
        }

        public string Name
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        public string UserName
        {
            get { return _UserName; }
        }

        public string LogingID
        {
            get { return _logingID; }
        }

        public Guid? OU_ID
        {
            get { return _OU_ID; }
        }

        public string OU_Name
        {
            get { return _OU_Name; }
        }

        #region IPrincipal 成员

        public IIdentity Identity
        {
            get { return iIdentity; }
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the one current role; a null or empty role name
        /// always gives false.
        /// </summary>
        public bool IsInRole(string role)
        {
            if (!string.IsNullOrEmpty(role) && role == CurrentRoleName)
                return true;
            return false;
        }

        #endregion

    }
}
