using System;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using System.Windows;
using PodosatLogManager;

namespace PodosatControls.SecondaryControls.Mail
{
    /// <summary>
    /// Writes an e-mail with the file attached and sends it through the SMTP server of the
    /// settings (appSettings SmtpHost and SmtpPort). The recipient starts as the current patient.
    /// </summary>
    public partial class MailPopup : Window
    {
        private string filePath;

        public MailPopup(string filePath)
        {
            InitializeComponent();
            this.filePath = filePath;
            tbAttachment.Text = Path.GetFileName(filePath);
            if (Tools.CurrentPatient != null)
                txtTo.Text = Tools.CurrentPatient.Pati_MailAddress;
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (MailMessage message = new MailMessage(txtFrom.Text, txtTo.Text, txtSubject.Text, txtBody.Text))
                using (SmtpClient client = new SmtpClient(ConfigurationManager.AppSettings["SmtpHost"], int.Parse(ConfigurationManager.AppSettings["SmtpPort"])))
                {
                    message.Attachments.Add(new Attachment(filePath));
                    client.Send(message);
                }
                LogManager.TorravexMessageBox("Le message a été envoyé.", Tools.ProductName, false);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "SendMail", true);
            }
        }
    }
}
