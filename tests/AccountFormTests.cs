using niconicoSeigaGetter;
using Xunit;

namespace niconicoSeigaGetter.Tests
{
    public class AccountFormTests
    {
        [Fact]
        public void AccountSettingShowsTheAccountKeepsItOnCancelAndStoresItOnOK()
        {
            DataManager data = DataManager.GetInstance();
            data.MailAddress = "old@example.com";
            data.Password = "old";
            string shown = null;
            string afterCancel = null;

            Ui.Run(form =>
            {
                Ui.Answer<AccountForm>(
                    dialog =>
                    {
                        shown = dialog.MailAddress + " " + dialog.Password;
                        dialog.MailAddress = "new@example.com";
                        Ui.Click(dialog, "buttonCancel");
                    },
                    dialog =>
                    {
                        dialog.MailAddress = "new@example.com";
                        dialog.Password = "new";
                        Ui.Click(dialog, "buttonOK");
                    });
                Ui.Click(form, "buttonAccountSetting");
                afterCancel = data.MailAddress + " " + data.Password;
                Ui.Click(form, "buttonAccountSetting");
            });

            Assert.Equal("old@example.com old", shown);
            Assert.Equal("old@example.com old", afterCancel);
            Assert.Equal("new@example.com new", data.MailAddress + " " + data.Password);
        }
    }
}
