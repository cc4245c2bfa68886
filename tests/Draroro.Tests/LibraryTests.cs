using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Draroro;
using Draroro.CSV;
using Draroro.XML;
using Xunit;

namespace Draroro.Tests
{
    public class Row
    {
        public string Code { get; set; }
        public decimal Price { get; set; }
    }

    public class Derived : Row
    {
        public string Extra { get; set; }
    }

    public class LibraryTests
    {
        [Fact]
        public void CsvExportWritesHeaderAndQuotesSeparators()
        {
            var rows = new List<Row> { new Row { Code = "A1", Price = 2.5m }, new Row { Code = "B, \"2\"", Price = 3m } };
            var path = Path.GetTempFileName();
            new Export<Row>(rows).ExportToFile(path, true);
            // A field holding a comma or quotes is wrapped in quotes, with each inner quote
            // doubled. 3m is written as "3". Every row, the last one too, ends with
            // Environment.NewLine.
            Assert.Equal("Code,Price" + Environment.NewLine + "A1,2.5" + Environment.NewLine + "\"B, \"\"2\"\"\",3" + Environment.NewLine, File.ReadAllText(path));
            // Passing false leaves out the header row.
            Assert.DoesNotContain("Code", new Export<Row>(rows).DoExport(false));
        }

        [Fact]
        public void XmlRoundTripsAndOverrideSerializerIgnoresDeclaredProperties()
        {
            var xml = Serialisation.XmlSerializeToString(new Row { Code = "X", Price = 1.25m });
            var back = Serialisation.XmlDeserializeFromString<Row>(xml);
            Assert.Equal("X", back.Code);
            Assert.Equal(1.25m, back.Price);

            // Neither Extra nor the inherited Code may appear in the output. Only the root
            // element, named Root, is written.
            var serializer = SerializationIgnoreOverrideCreator<Derived>.CreateOverrideSerializer(new[] { typeof(Derived) }, new Type[0]);
            var writer = new StringWriter();
            serializer.Serialize(writer, new Derived { Code = "C", Extra = "hidden" });
            Assert.DoesNotContain("hidden", writer.ToString());
            Assert.DoesNotContain("<Code>", writer.ToString());
            Assert.Contains("<Root", writer.ToString());
        }

        [Fact]
        public void CommandLineSplitAndJoinRoundTrip()
        {
            // An empty argument and arguments with spaces or quotes must all survive the round
            // trip.
            var args = new[] { "-db:My Company", "plain", "say \"hi\"", "" };
            Assert.Equal(args, CommandLine.Split(CommandLine.Join(args)));
            // Runs of spaces separate arguments and the surrounding quotes are removed, but the
            // backslashes are kept.
            Assert.Equal(new[] { "-f:C:\\a b", "x" }, CommandLine.Split("  \"-f:C:\\a b\"   x "));
        }

        [Fact]
        public void MailerSendsThroughSmtpServer()
        {
            // Port 0 lets the OS pick a free port, which is read back on the next line.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The sink starts before sending, so an accept is already waiting when the mailer
            // connects.
            var received = Task.Run(() => SmtpSink.Receive(listener));

            var settings = new MailerSettings { MailServer = "127.0.0.1", MailPort = port, MailSender = "from@example.com" };
            new Emails { new Email(new[] { "to@example.com" }, "Subject 1", "Body text", null) }.Send(settings);

            Assert.True(received.Wait(10000));
            Assert.Contains("RCPT TO:<to@example.com>", received.Result);
            Assert.Contains("Subject: Subject 1", received.Result);
            Assert.Contains("Body text", received.Result);
        }
    }

    /// <summary>
    /// A one-message SMTP server on loopback for the mail test: it records the whole conversation.
    /// </summary>
    public static class SmtpSink
    {
        public static string Receive(TcpListener listener)
        {
            var log = new StringBuilder();
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                // SMTP lines end in CRLF. AutoFlush sends each reply before the next read.
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 localhost");
                string line;
                // ReadLine returns null when the client closes the connection.
                while ((line = reader.ReadLine()) != null)
                {
                    log.AppendLine(line);
                    // Verbs are compared without regard to case.
                    var verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 go on");
                        while ((line = reader.ReadLine()) != null && line != ".") log.AppendLine(line);
                        writer.WriteLine("250 queued");
                    }
                    else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 ok");
                }
            }
            // The listener is stopped after one conversation, so this sink serves only one
            // message.
            listener.Stop();
            return log.ToString();
        }
    }
}
