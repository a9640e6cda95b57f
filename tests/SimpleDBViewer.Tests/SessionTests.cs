/*
 * Tests sign-in, the main window's guard when nobody is signed in, sign-out, and how the main
 * window is limited for a driver account. Each test goes through the real forms with the helpers
 * of DbTest and checks the result in the static UserSession and in the form's private controls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SimpleDBViewer.Tests
{
    public class SessionTests : DbTest
    {
        [Fact]
        public void RightPasswordSignsInWithRoleAndDriver()
        {
            // This seeded account is active and linked to a driver. OK means the sign-in window
            // closed itself, because the helper presses Cancel only when the window is still open.
            Assert.Equal(DialogResult.OK, SignIn("ivanov", "1234"));

            Assert.True(UserSession.IsLoggedIn);
            Assert.False(UserSession.IsAdmin);
            Assert.Equal("ivanov", UserSession.CurrentUser.Login);
            Assert.Equal("user", UserSession.CurrentUser.Role);
            // The driver id is 1 because the seed restarts identities, so the first inserted
            // driver gets id 1.
            Assert.Equal(1, UserSession.CurrentUser.DriverId);
        }

        [Fact]
        public void WrongPasswordInactiveAccountAndEmptyFieldAreRefused()
        {
            List<string> messages = new List<string>();

            // The three cases are a wrong password, the right password on an inactive account, and
            // an empty password. Each one leaves the window open, so the helper cancels it.
            Assert.Equal(DialogResult.Cancel, SignIn("ivanov", "12345", messages));
            Assert.Equal(DialogResult.Cancel, SignIn("blocked", "1234", messages));
            Assert.Equal(DialogResult.Cancel, SignIn("admin", "", messages));

            Assert.False(UserSession.IsLoggedIn);
            // A wrong password and an inactive account give the same message, so the two can't be
            // told apart. The empty field is refused with its own text. Entries follow the order
            // of the calls.
            Assert.Equal(new[]
            {
                "Вход: Неверный логин или пароль, либо учётная запись отключена.",
                "Вход: Неверный логин или пароль, либо учётная запись отключена.",
                "Вход: Введите логин и пароль."
            }, messages);
        }

        [Fact]
        public void MainFormWithoutSignInWarnsAndCloses()
        {
            List<string> messages = new List<string>();
            MainForm form;
            // The MainForm constructor itself shows the warning, so Answer has to be armed before
            // the form is created.
            using (Answer(messages))
                form = new MainForm();

            Assert.Equal("Доступ запрещён: Сначала выполните вход в систему.", messages.Single());
            // The constructor disposes the form, so the test never has to close it.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void SignOutClearsTheSessionAndClosesTheMainForm()
        {
            MainForm form = OpenMainForm("admin", "admin");

            Click(form, "btnLogout");

            Assert.False(UserSession.IsLoggedIn);
            // After sign-out the form is no longer visible.
            Assert.False(form.Visible);
        }

        [Fact]
        public void DriverSeesOnlyTheThreePersonalSectionsWithOwnRows()
        {
            MainForm form = OpenMainForm("ivanov", "1234");

            ComboBox sections = Get<ComboBox>(form, "cmbTables");
            Assert.Equal(new[] { "Мои данные", "Мои экзамены", "Моё удостоверение" },
                sections.Items.Cast<TableInfo>().Select(t => t.DisplayName));
            // The search tab is taken out of the tab control, not just hidden.
            Assert.False(Get<TabControl>(form, "tabControl").TabPages.Contains(Get<TabPage>(form, "tabSearch")));
            Assert.False(Get<Button>(form, "btnAdd").Visible);
            Assert.False(Get<Button>(form, "btnDelete").Visible);
            // Two drivers are seeded, and Single proves that only the account's own driver row is
            // shown.
            Assert.Equal("Иванов Иван Иванович", Column(Grid(form), "driver_display").Single());

            SelectSection(form, "Мои экзамены");
            // The seed holds three exams, and the third belongs to the other driver. The driver's
            // two attempts come newest first.
            Assert.Equal(new[] { "2", "1" }, Column(Grid(form), "attempt_number"));
            Assert.Equal(new[] { "23", "23" }, Column(Grid(form), "driver_age"));

            SelectSection(form, "Моё удостоверение");
            Assert.Equal("77-123456", Column(Grid(form), "license_number").Single());
        }

        [Fact]
        public void DriverAccountWithoutDriverSeesTheMessageRow()
        {
            // This account is active but has no driver, so the grid holds one row with a message
            // column instead of data.
            MainForm form = OpenMainForm("nobody", "1234");

            Assert.Equal("Учётная запись не привязана к водителю. Обратитесь к администратору.",
                Column(Grid(form), "message").Single());
        }
    }
}
