/*
 * Checks the tray program's token and user storage, its single-instance guard, its message form
 * and its dialog invoker. The storage tests build savers over a new folder's database, then make
 * another saver over the same folder to see what outlives a restart. Windows Forms work runs on a
 * separate STA thread through OnStaThread, which brings that thread's exception and a timeout back
 * to the test.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using torbeRia;
using torbeRia.BusinessLogic;
using torbeRia.BusinessLogic.Infrastructure;
using torbeRia.BusinessLogic.Services;
using torbeRia.Views;
using Xunit;
using ZentaNor.Login.Contracts.Models.Rest;
using ZentaNor.Login.Infrastructure.Crypto;
using ZentaNor.Tests.Login;

namespace ZentaNor.Tests.TorbeRia
{
    /// <summary>The tray program's parts that need no WPF.</summary>
    public class TrayProgramTests
    {
        /// <summary>
        /// Each call builds a saver over the same folder's database, so a second call acts as the
        /// program started again.
        /// </summary>
        private static ProtectedSaver NewSaver(string folder) =>
            new ProtectedSaver(new MileVioStorageProvider(folder), new RefreshTokenCryptographer(), new RecordingLogger());

        [Fact]
        public void ProtectedSaver_StoresTheRefreshTokenEncrypted_ForANewInstance_AndTheAccessTokenOnlyInMemory()
        {
            var folder = StandIn.NewFolder();
            var saver = NewSaver(folder);

            saver.SaveTokens(new NdRefreshTokenResponse { AccessToken = "access", RefreshToken = "refresh", ExpiresIn = 3600 });
            var restarted = NewSaver(folder);

            // The refresh token survives in the database, yet the stored text differs from it, so
            // it is kept encrypted.
            Assert.Equal("refresh", restarted.GetRefreshToken());
            using (var storage = new MileVioStorageProvider(folder).GetMileVioStorage())
            {
                Assert.NotEqual("refresh", storage.AuthenticatedUserInfo.Find("RefreshToken").Value);
            }

            // The access token lives only in the saver that received it; a new saver has none, and
            // its expiry lies in the past.
            Assert.Equal("access", saver.GetAccessToken());
            Assert.Null(restarted.GetAccessToken());
            // ExpiresIn 3600 is one hour, yet the expiry lies about 58 minutes ahead, so the saver
            // sets it some two minutes early.
            Assert.InRange(saver.GetAccessTokenExpirationDate(), DateTime.Now.AddMinutes(57.9), DateTime.Now.AddMinutes(58));
            Assert.True(restarted.GetAccessTokenExpirationDate() < DateTime.Now);
            // Saving null tokens removes the stored refresh token as well.
            saver.SaveTokens(null);
            Assert.Null(NewSaver(folder).GetRefreshToken());
        }

        [Fact]
        public void UserAdapter_SavesReadsAndForgetsTheSignedInUser()
        {
            var folder = StandIn.NewFolder();
            var users = new UserAdapter(NewSaver(folder));

            // A second adapter over a new saver reads the user back, so the user is kept in the
            // database.
            users.SaveCurrentUserData(new NdUserInfo { Id = "u1", DisplayName = "Ada Lovelace", Email = "ada@example.com" });
            var signedIn = new UserAdapter(NewSaver(folder)).GetCurrentUserInfo();
            // Saving null forgets the signed-in user, but the user's MileVioUserInfos row stays,
            // as checked below.
            users.SaveCurrentUserData(null);

            Assert.Equal("Ada Lovelace", signedIn.Result.DisplayName);
            Assert.False(users.GetCurrentUserId().HasResult);
            using (var storage = new MileVioStorageProvider(folder).GetMileVioStorage())
            {
                Assert.NotNull(storage.MileVioUserInfos.Find("u1"));
            }
        }

        [Fact]
        public void SingleApplicationInstance_IsSingleOnlyForTheFirstOwner()
        {
            bool? second = null;
            using (var first = new SingleApplicationInstance())
            {
                // The second instance is made on another thread while the first is still alive.
                var other = new Thread(() => second = new SingleApplicationInstance().IsSingleInstance);
                other.Start();
                other.Join();

                Assert.True(first.IsSingleInstance);
                Assert.False(second);
            }
        }

        [Fact]
        public void MessageForm_ClosesWithOk_AndItsCheckBoxIsReadBack()
        {
            DialogResult result = DialogResult.None;
            var isChecked = false;
            string title = null;
            // The form is shown modally on an STA thread, which Windows Forms dialogs need.
            OnStaThread(() =>
            {
                using (var form = new MessageForm("Files were uploaded", "Upload", "Do not show this message anymore", MessageBoxIcon.Exclamation))
                {
                    // Once shown, the form's check box is ticked and its button clicked, which
                    // closes it with OK; Single fails unless each control is the only one of its
                    // kind.
                    form.Shown += (sender, e) =>
                    {
                        form.Controls.OfType<CheckBox>().Single().Checked = true;
                        form.Controls.OfType<Button>().Single().PerformClick();
                    };
                    result = form.ShowDialog();
                    isChecked = form.ReturnCheckedValue;
                    title = form.Text;
                }
            });

            Assert.Equal(DialogResult.OK, result);
            Assert.True(isChecked);
            Assert.Equal("Upload", title);
        }

        [Fact]
        public void Invoker_ShowsACommonDialogOnItsOwnStaThread_OwnedByAHiddenForm()
        {
            // The scripted dialog records its thread's apartment and its owner handle instead of
            // showing a window.
            var dialog = new ScriptedDialog();

            var result = new Invoker(dialog).Invoke();

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(ApartmentState.STA, dialog.Apartment);
            Assert.NotEqual(IntPtr.Zero, dialog.Owner);
        }

        private static void OnStaThread(Action action)
        {
            // An exception inside the thread would not reach the test by itself, so it is caught
            // here and asserted on after the join.
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join fails the test after 30 seconds instead of hanging it when a dialog never
            // closes.
            Assert.True(thread.Join(TimeSpan.FromSeconds(30)));
            Assert.Null(failure);
        }

        private class ScriptedDialog : CommonDialog
        {
            public ApartmentState Apartment { get; private set; }
            public IntPtr Owner { get; private set; }

            public override void Reset()
            {
            }

            /// <summary>
            /// Returning true makes CommonDialog.ShowDialog report OK.
            /// </summary>
            protected override bool RunDialog(IntPtr hwndOwner)
            {
                Apartment = Thread.CurrentThread.GetApartmentState();
                Owner = hwndOwner;
                return true;
            }
        }
    }
}
