/*
 * Exercises the password change page and the password policy page through the Browser: changing
 * one's own password, an administrator setting or clearing another user's password, and the
 * length, history, digit, case and special character rules. Each test starts from
 * RoleTreeTests.Roles and checks both what the page shows (messages, validation texts, disabled
 * fields) and the stored rows read back with SQL. Change fills the current, new and confirm boxes
 * and presses Save.
 */
using System;
using System.Linq;
using Xunit;

namespace AccessControl.Tests
{
	public class PasswordTests
	{
		static Browser ChangePassword(Site site, string user = null) { return site.Open("ChangePasswordApplet", user); }

		static Browser Change(Browser b, string current, string password, string confirm = null)
		{
			// A null confirm repeats the new password, so only tests about a mismatch pass one.
			return b.Set("ebCurrentUserPassword", current).Set("ebPassword", password).Set("ebConfirm", confirm ?? password).Click("Save");
		}

		/// <summary>ann is in role A1, which is given the right System/User/Administrate Passwords.</summary>
		static Site WithPasswordAdministrator()
		{
			var site = RoleTreeTests.Roles();
			// RoleKey 1002 and AccessId 3 are the role and right named in the summary above.
			site.Sql("INSERT INTO RoleRight (RoleKey, AccessId) VALUES (1002, 3)");
			return site;
		}

		[Fact]
		public void ChangeYourOwnPassword()
		{
			var site = RoleTreeTests.Roles();
			var b = ChangePassword(site);
			// Without the administrate right the user name box shows the signed-in user and is
			// disabled.
			Assert.Contains("name=\"ebUserName\" id=\"ebUserName\" value=\"admin\" disabled", b.Html);
			// A blank current password is accepted because admin starts without a stored code.
			Change(b, "", "first-1");
			Assert.EndsWith("/Default.aspx", b.Url);
			Assert.Equal(new[] { "The password of admin was changed." }, b.Messages);
			string first = site.Scalar("SELECT AuthorizationCode FROM AccessUser WHERE UserKey = 1");
			// The stored code must not contain the password text.
			Assert.DoesNotContain("first-1", first);

			// The current password is now first-1, so "wrong" fails; each following step breaks
			// one rule and sees its own message, and the page stays on ChangePassword.aspx after a
			// failure.
			b = Change(ChangePassword(site), "wrong", "second-2");
			Assert.Equal("Your current password is not correct.", b.Validation("ebCurrentUserPassword"));
			Change(b, "first-1", "second-2", "second-3");
			Assert.Equal("The confirmation differs from the new password.", b.Validation("ebConfirm"));
			Change(b, "first-1", "abc");
			Assert.Equal("The password must have at least 6 characters.", b.Validation("ebPassword"));
			Assert.EndsWith("ChangePassword.aspx", b.Url.Split('?')[0]);
			Change(b, "first-1", "first-1");
			// Reusing first-1 is refused by the history rule, whose default depth PasswordPolicy
			// shows as 3.
			Assert.Equal("The password was used recently; choose another.", b.Validation("ebPassword"));
			Change(b, "first-1", "second-2");
			Assert.Equal(new[] { "The password of admin was changed." }, b.Messages);

			// After the second change first-1 no longer counts as current.
			b = Change(ChangePassword(site), "first-1", "third-3");
			Assert.Equal("Your current password is not correct.", b.Validation("ebCurrentUserPassword"));
			Change(b, "second-2", "third-3");
			Assert.Equal(new[] { "The password of admin was changed." }, b.Messages);
		}

		[Fact]
		public void WithoutTheRightAPostedNameOrClearFlagIsIgnored()
		{
			var site = RoleTreeTests.Roles();
			var b = ChangePassword(site, "bob");
			Assert.DoesNotContain("cbClearPassword", b.Html);
			// bob lacks the right and the clear box is not on his page, so these fields are posted
			// by hand; the server must still change bob's password only.
			b.Set("ebUserName", "ann").Set("cbClearPassword", "on").Set("__shown", "cbRequireChange,cbClearPassword");
			Change(b, "", "bobs-new");
			Assert.Equal(new[] { "The password of bob was changed." }, b.Messages);
			// Only bob's row gains a code; every other user's stays NULL.
			Assert.Equal("1", site.Scalar("SELECT COUNT(*) FROM AccessUser WHERE AuthorizationCode IS NOT NULL"));
			Assert.NotEqual("", site.Scalar("SELECT AuthorizationCode FROM AccessUser WHERE UserName = 'bob'"));
		}

		[Fact]
		public void AdministratorSetsAnotherUsersPassword()
		{
			var site = WithPasswordAdministrator();
			var b = ChangePassword(site, "ann");
			// With the right, the user name box is empty and can be edited.
			Assert.Contains("name=\"ebUserName\" id=\"ebUserName\" value=\"\" />", b.Html);
			b.Set("ebUserName", "nobody");
			Change(b, "", "bobs-new");
			Assert.Equal("There is no user with this name.", b.Validation("ebUserName"));
			b.Set("ebUserName", "bob").Tick("cbRequireChange", true);
			Change(b, "", "bobs-new");
			Assert.Equal(new[] { "The password of bob was changed." }, b.Messages);
			// Require change is stored as an expiry date of yesterday.
			Assert.Equal(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), site.Scalar("SELECT substr(PasswordExpireDate, 1, 10) FROM AccessUser WHERE UserName = 'bob'"));
			// ann's code reads as an empty string only because Scalar turns NULL into "".
			Assert.Equal("", site.Scalar("SELECT AuthorizationCode FROM AccessUser WHERE UserName = 'ann'"));
		}

		[Fact]
		public void AdministratorClearsAPassword()
		{
			var site = WithPasswordAdministrator();
			// Gives bob a code and four failed attempts so the clear can be seen resetting both.
			site.Sql("UPDATE AccessUser SET AuthorizationCode = 'x:y', LoginAttempts = 4 WHERE UserName = 'bob'");
			// Apply only redraws the form: ticking clear disables the password box and shows the
			// notice, and unticking enables it again.
			var b = ChangePassword(site, "ann").Tick("cbClearPassword", true).Click("Apply");
			Assert.Equal(new[] { "The password will be cleared: the user signs in with a blank password." }, b.Messages);
			Assert.Contains("name=\"ebPassword\" id=\"ebPassword\" value=\"\" disabled", b.Html);
			b.Tick("cbClearPassword", false).Click("Apply");
			Assert.Contains("name=\"ebPassword\" id=\"ebPassword\" value=\"\" />", b.Html);
			b.Tick("cbClearPassword", true).Click("Apply").Set("ebUserName", "bob").Click("Save");
			Assert.Equal(new[] { "The password of bob was changed." }, b.Messages);
			// After clearing, the code is NULL (shown empty by ifnull), LoginAttempts is 0 and the
			// expiry is 90 days ahead.
			Assert.Equal("|0|" + DateTime.Today.AddDays(90).ToString("yyyy-MM-dd"),
				site.Scalar("SELECT ifnull(AuthorizationCode, '') || '|' || LoginAttempts || '|' || substr(PasswordExpireDate, 1, 10) FROM AccessUser WHERE UserName = 'bob'"));
		}

		[Fact]
		public void PasswordPolicy()
		{
			var site = RoleTreeTests.Roles();
			var b = site.Open("PasswordSettingsApplet");
			// With Settings empty the page shows length 6 and history 3.
			Assert.Contains("name=\"ebLength\" id=\"ebLength\" value=\"6\"", b.Html);
			Assert.Contains("name=\"ebHistory\" id=\"ebHistory\" value=\"3\"", b.Html);
			b.Set("ebLength", "many").Click("Save");
			Assert.NotEmpty(b.Messages);
			// A non-numeric length gives a message and writes nothing to Settings.
			Assert.Equal("0", site.Scalar("SELECT COUNT(*) FROM Settings"));
			b.Set("ebLength", "10").Set("ebDays", "30").Tick("cbNumeric", true).Click("Save");
			// One Save writes seven Settings rows, each stamped with the signed-in user.
			Assert.Equal("7", site.Scalar("SELECT COUNT(*) FROM Settings WHERE ChangedBy = 'admin'"));
			b = site.Open("PasswordSettingsApplet");
			Assert.Contains("name=\"ebLength\" id=\"ebLength\" value=\"10\"", b.Html);
			Assert.Contains("id=\"cbNumeric\" checked", b.Html);

			// The new minimum of 10 and the digit rule then apply to the change page, length
			// checked first.
			b = Change(ChangePassword(site), "", "short-1");
			Assert.Equal("The password must have at least 10 characters.", b.Validation("ebPassword"));
			Change(b, "", "long-enough");
			Assert.Equal("The password must contain a number.", b.Validation("ebPassword"));
			Change(b, "", "long-enough-1");
			Assert.Equal(new[] { "The password of admin was changed." }, b.Messages);
		}
	
		[Fact]
		public void MixedCaseAndSpecialCharacterRules()
		{
			var site = RoleTreeTests.Roles();
			// Both rules are ticked and saved in one post.
			site.Open("PasswordSettingsApplet")
				.Tick("cbMixedCase", true).Tick("cbSpecial", true).Click("Save");
			// Each candidate fails one rule only, case before special character; the hyphens in
			// the last one count as special characters.
			var b = Change(ChangePassword(site), "", "lowercase-only");
			Assert.Equal("The password must contain upper and lower case letters.", b.Validation("ebPassword"));
			Change(b, "", "MixedButPlain");
			Assert.Equal("The password must contain a special character.", b.Validation("ebPassword"));
			Change(b, "", "Mixed-And-Special");
			Assert.Equal(new[] { "The password of admin was changed." }, b.Messages);
		}
	}
}
