/*
 * Test helpers for reading what the SMTP server delivered. Unique addresses keep each test's mail
 * apart, To finds stored messages by an exact To header, and Attachment decodes a base64 part by
 * the prefix of its file name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The tests share one database, one SMTP server and the service's timer: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Mail
{
    // servers.sh runs the SMTP server with its Maildir here.
    const string Maildir = "/tmp/billing-mail/maildir/new";

    public static string NewAddress(string name)
    {
        return name + "." + Guid.NewGuid().ToString("N") + "@example.com";
    }

    public static string[] To(string address)
    {
        return Directory.GetFiles(Maildir).Select(File.ReadAllText)
            .Where(m => Regex.IsMatch(m, "^To: " + Regex.Escape(address) + "$", RegexOptions.Multiline)).ToArray();
    }

    public static byte[] Attachment(string mail, string namePrefix)
    {
        // Skips from the name parameter past the remaining part header lines to the blank line,
        // then captures the base64 body; FromBase64String ignores its line breaks.
        Match m = Regex.Match(mail, "name=\"?" + Regex.Escape(namePrefix) + ".*\n(?:.+\n)*\n([A-Za-z0-9+/=\n]+)");
        Assert.True(m.Success, namePrefix + " is not attached");
        return Convert.FromBase64String(m.Groups[1].Value);
    }
}
