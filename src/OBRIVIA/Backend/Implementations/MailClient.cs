/*
 * Holds SMTP settings bound from the MailSettings configuration section and builds SmtpClient
 * instances from them. Validate tells callers whether those settings are complete enough to send
 * mail.
 */
using System;
using System.Net;
using System.Net.Mail;
using Microsoft.Extensions.Configuration;

namespace OBRIVIA.Backend.Implementations
{
    public class MailClient : IMailClient
    {
        private MailSettings _settings = new MailSettings();

        public MailClient(IConfiguration configuration)
        {
            configuration.Bind("MailSettings", _settings);
        }

        public SmtpClient Client
        {
            // Each read builds a new SmtpClient, so the caller owns and disposes every instance it
            // gets.
            get
            {
                SmtpClient client = new SmtpClient();

                try
                {
                    client = new SmtpClient
                    {
                        Host = _settings.Host,
                        Credentials = new NetworkCredential(_settings.UserName, _settings.Password),
                        Port = _settings.Port,
                        EnableSsl = _settings.Ssl
                    };
                }
                catch (Exception)
                {
                    throw;
                }

                return client;
            }
        }

        public bool Validate()
        {
            // Valid only when the Configured flag is set and sender, host, a positive port, user
            // name and password are all present; Ssl is not checked.
            if (!_settings.Configured)
                return false;
            if (string.IsNullOrWhiteSpace(_settings.From) || string.IsNullOrWhiteSpace(_settings.Host) || _settings.Port <= 0 || string.IsNullOrWhiteSpace(_settings.UserName) || string.IsNullOrWhiteSpace(_settings.Password))
                return false;
            return true;
        }
        public string FromAddress => _settings.From;
    }

    /// <summary>
    /// Bound from the MailSettings configuration section.
    /// </summary>
    public class MailSettings
    {
        public string From { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public bool Ssl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool Configured { get; set; }
    }
}
