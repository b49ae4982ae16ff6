// Stand-in for the MIME message classes of the OpenPOP library, which NuGet does not serve: the
// members POPEmailManager reads, over a message that MimeKit has parsed.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace OpenPOP.MIME
{
    /// <summary>
    /// A message downloaded from the server.
    /// </summary>
    public class Message
    {
        public Message(MimeMessage message)
        {
            Headers = new OpenPOP.MIME.Header.MessageHeader(message);
            Attachments = message.Attachments.Select(entity => new Attachment(entity)).ToList();
        }

        public OpenPOP.MIME.Header.MessageHeader Headers { get; private set; }

        /// <summary>
        /// The parts sent with Content-Disposition: attachment, in message order.
        /// </summary>
        public List<Attachment> Attachments { get; private set; }
    }

    /// <summary>
    /// One attached file of a message.
    /// </summary>
    public class Attachment
    {
        private readonly MimeEntity m_Entity;

        public Attachment(MimeEntity entity)
        {
            m_Entity = entity;
        }

        /// <summary>
        /// The file name the sender gave, or null when it gave none.
        /// </summary>
        public string ContentFileName
        {
            get { return m_Entity.ContentDisposition?.FileName ?? m_Entity.ContentType.Name; }
        }

        /// <summary>
        /// Writes the decoded content to path; an attached message is written whole.
        /// </summary>
        public void SaveToFile(string path)
        {
            using (FileStream stream = File.Create(path))
            {
                MimePart part = m_Entity as MimePart;
                if (part != null)
                {
                    part.Content.DecodeTo(stream);
                }
                else
                {
                    ((MessagePart)m_Entity).Message.WriteTo(stream);
                }
            }
        }
    }
}

namespace OpenPOP.MIME.Header
{
    /// <summary>
    /// The header fields of a message that the agent reads.
    /// </summary>
    public class MessageHeader
    {
        public MessageHeader(MimeMessage message)
        {
            Subject = message.Subject;
            Date = message.Headers[HeaderId.Date];
            MailboxAddress from = message.From.Mailboxes.FirstOrDefault();
            From = from == null ? null : new HeaderAddress(from.Address);
            string returnPath = message.Headers[HeaderId.ReturnPath];
            ReturnPath = returnPath == null ? null : new HeaderAddress(returnPath.Trim().Trim('<', '>').Trim());
        }

        public string Subject { get; private set; }

        /// <summary>
        /// The Date field as the sender wrote it, or null when there is none.
        /// </summary>
        public string Date { get; private set; }

        /// <summary>
        /// The first mailbox of the From field, or null when there is none.
        /// </summary>
        public HeaderAddress From { get; private set; }

        /// <summary>
        /// The Return-Path field, or null when there is none.
        /// </summary>
        public HeaderAddress ReturnPath { get; private set; }
    }

    /// <summary>
    /// An e-mail address from a header field.
    /// </summary>
    public class HeaderAddress
    {
        public HeaderAddress(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }
    }
}
