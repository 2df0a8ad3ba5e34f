/*
 * Checks how CustomPrincipalFactory.Create splits a '|'-separated string into a CustomPrincipal.
 * The fields come in the order login, name, OU id, OU name, user id, role name and role id.
 */
using System;
using System.Security.Principal;
using Xunit;

namespace Branebex.Common.Tests
{
    public class PrincipalTests
    {
        [Fact]
        public void FactoryCreatesTheConfiguredPrincipal()
        {
            var ou = Guid.NewGuid();
            var user = Guid.NewGuid();
            var identity = new GenericIdentity("login");
            // Empty user id and role id fields come back as null rather than an empty guid.
            var principal = (CustomPrincipal)CustomPrincipalFactory.Create(identity, "login|name|" + ou + "|ou||role|");

            Assert.Same(identity, principal.Identity);
            Assert.Equal("login", principal.LoginID);
            Assert.Equal("name", principal.Name);
            Assert.Equal(ou, principal.OU_ID);
            Assert.Equal("ou", principal.OU_Name);
            Assert.Null(principal.UserID);
            Assert.Equal("role", principal.CurrentRoleName);
            Assert.Null(principal.CurrentRoleID);
            Assert.True(principal.IsInRole("role"));
            Assert.False(principal.IsInRole("admin"));

            // Here the OU id field is empty, while the user id and role id fields are filled; both
            // guid fields are parsed when present.
            principal = (CustomPrincipal)CustomPrincipalFactory.Create(identity, "l|n||o|" + user + "|r|" + ou);
            Assert.Equal(user, principal.UserID);
            Assert.Equal(ou, principal.CurrentRoleID);
        }
    }
}
