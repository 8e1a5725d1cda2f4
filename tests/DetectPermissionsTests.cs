using System;
using Xunit;

namespace ZenneVio.RenmeVex.Utils.Tests
{
    public class DetectPermissionsTests
    {
        /// <summary>
        /// Under Mono only the administrator role maps to a Unix group (root); guest and user are
        /// never reported.
        /// </summary>
        [Fact]
        public void TheAdministratorRoleFollowsTheRootUser()
        {
            Assert.Equal(Environment.UserName == "root", DetectPermissions.GetAdminRole());
            Assert.False(DetectPermissions.GetGuestRole());
            Assert.False(DetectPermissions.GetUserRole());
        }
    }
}
