/*
 * Holds the fields of one account, each written and read on its own through get and set methods.
 * Nothing here checks the values or ties them together, so each field stays whatever the caller
 * last set.
 */
namespace TelroTor
{
    /// <summary>
    /// A Windows account on this PC and the web-filter profile (child) mapped to it.
    /// </summary>
    public class WinUser
    {
        private string userName;
        private string userType;
        private string userSid;
        /// <summary>
        /// The child id and the child user name are set separately, so the caller must keep the two
        /// consistent with each other.
        /// </summary>
        private string childId;
        private string childUser;
        private int index;
        private bool appBlockerStatus;

        public string getUserName() { return userName; }
        public void setUserName(string userName) { this.userName = userName; }
        public string getUserType() { return userType; }
        public void setUserType(string userType) { this.userType = userType; }
        public string getUserSid() { return userSid; }
        public void setUserSid(string userSid) { this.userSid = userSid; }
        public string getChildId() { return childId; }
        public void setChildId(string childId) { this.childId = childId; }
        public string getChildUser() { return childUser; }
        public void setChildUser(string childUser) { this.childUser = childUser; }
        public void setIndex(int index) { this.index = index; }
        public void setAppBlockerStatus(bool appBlockerStatus) { this.appBlockerStatus = appBlockerStatus; }
    }
}
