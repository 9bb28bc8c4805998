// Example of the core library (Brarebex.EvdaDor): parses examples/mail.eml, builds a reply with
// MailBuilder, signs it with DKIM (RSA-SHA256, selector "sample") and prints the signed reply.
// The DKIM key is a sample made at run time (see README.md, "Library examples").
using System.IO;
using Brarebex.Net;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.Net.Smtp.Dmarc;
using Brarebex.Security.Cryptography.Keys;

var mail = new Mail(File.OpenRead("examples/mail.eml"));
Console.WriteLine("Parsed: \"" + mail.Subject + "\" from " + mail.Author + ", " + mail.MessageId);

var reply = new MailBuilder { Subject = "Re: " + mail.Subject, InReplyTo = mail.MessageId,
	Author = mail.ToRecipients.First(), TextBody = "Yes, come over.\r\n\r\n> " + mail.TextBody.ReadToEnd().TrimEnd().Replace("\r\n", "\r\n> ") + "\r\n" };
reply.References.Add(mail.MessageId);
reply.ToRecipients.Add(mail.Author.MailAddress);
var signed = reply.ToMailAsync().Result;

var key = new Asn1RsaPrivateKey(new BinaryReader(File.OpenRead("/tmp/dkim-sample.der")));
new DkimSigner(new[] { new DkimRsaSignatureProvider(key, "sample", "shopping.example.net") }).SignAsync(signed).Wait();

Console.WriteLine("The reply, signed for shopping.example.net (selector sample):");
var output = Console.OpenStandardOutput();
signed.SerializeAsync(output).Wait();
output.Flush();
Console.WriteLine();
