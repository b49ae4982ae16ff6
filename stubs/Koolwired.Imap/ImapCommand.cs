// Stand-in for the mailbox classes of the Koolwired.Imap library, which NuGet does not serve: the
// members IMAPEmailManager calls, handed on to MailKit's ImapFolder. Message numbers given to
// SetDeleted are 1-based, as in IMAP; Messages and BodyParts are indexed from 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailKit;
using MimeKit;

namespace Koolwired.Imap
{
    /// <summary>
    /// The Content-Transfer-Encoding of a body part.
    /// </summary>
    public enum BodyPartEncoding
    {
        DEFAULT,
        SEVENBIT,
        EIGHTBIT,
        BINARY,
        BASE64,
        QUOTEDPRINTABLE,
        UUENCODE
    }

    /// <summary>
    /// Mailbox commands over an authenticated ImapConnect. They act on the mailbox last opened by
    /// Examine or Select.
    /// </summary>
    public class ImapCommand
    {
        private readonly ImapConnect m_Connect;
        private IMailFolder m_Folder;

        public ImapCommand(ImapConnect connect)
        {
            m_Connect = connect;
        }

        /// <summary>
        /// Opens the mailbox read-only.
        /// </summary>
        public ImapMailbox Examine(string mailbox)
        {
            return Open(mailbox, FolderAccess.ReadOnly);
        }

        /// <summary>
        /// Opens the mailbox for changes.
        /// </summary>
        public ImapMailbox Select(string mailbox)
        {
            return Open(mailbox, FolderAccess.ReadWrite);
        }

        private ImapMailbox Open(string mailbox, FolderAccess access)
        {
            m_Folder = m_Connect.Client.GetFolder(mailbox);
            m_Folder.Open(access);
            return new ImapMailbox(m_Folder);
        }

        /// <summary>
        /// Fills box.Messages with the envelope and arrival date of every message, oldest first.
        /// </summary>
        public ImapMailbox Fetch(ImapMailbox box)
        {
            if (box.Exist > 0)
            {
                FetchRequest request = new FetchRequest(MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.InternalDate);
                box.Messages = box.Folder.Fetch(0, -1, request).Select(summary => new ImapMailboxMessage(summary)).ToList();
            }
            return box;
        }

        /// <summary>
        /// Fills msg.BodyParts with the leaf parts of the message, in message order, without
        /// their content.
        /// </summary>
        public ImapMailboxMessage FetchBodyStructure(ImapMailboxMessage msg)
        {
            IMessageSummary summary = m_Folder.Fetch(new[] { msg.UniqueId }, new FetchRequest(MessageSummaryItems.BodyStructure)).Single();
            msg.BodyParts = Leaves(summary.Body).Select(part => new ImapMessageBodyPart(part)).ToList();
            return msg;
        }

        private static IEnumerable<BodyPartBasic> Leaves(BodyPart part)
        {
            BodyPartMultipart multipart = part as BodyPartMultipart;
            return multipart == null ? new[] { (BodyPartBasic)part } : multipart.BodyParts.SelectMany(Leaves);
        }

        /// <summary>
        /// Downloads the content of msg.BodyParts[part].
        /// </summary>
        public ImapMailboxMessage FetchBodyPart(ImapMailboxMessage msg, int part)
        {
            ImapMessageBodyPart bodyPart = msg.BodyParts[part];
            MimeEntity entity = m_Folder.GetBodyPart(msg.UniqueId, bodyPart.Part);
            using (MemoryStream encoded = new MemoryStream())
            using (MemoryStream decoded = new MemoryStream())
            {
                MimePart mimePart = entity as MimePart;
                if (mimePart != null)
                {
                    mimePart.Content.WriteTo(encoded);
                    mimePart.Content.DecodeTo(decoded);
                    bodyPart.ContentEncoding = (BodyPartEncoding)Enum.Parse(typeof(BodyPartEncoding), mimePart.ContentTransferEncoding.ToString(), true);
                }
                else
                {
                    ((MessagePart)entity).Message.WriteTo(decoded);
                    decoded.WriteTo(encoded);
                }
                bodyPart.Data = Encoding.UTF8.GetString(encoded.ToArray());
                bodyPart.DataBinary = decoded.ToArray();
            }
            return msg;
        }

        /// <summary>
        /// Sets or clears the \Deleted flag of message number messageNumber.
        /// </summary>
        public void SetDeleted(int messageNumber, bool deleted)
        {
            StoreFlagsRequest request = new StoreFlagsRequest(deleted ? StoreAction.Add : StoreAction.Remove, MessageFlags.Deleted) { Silent = true };
            m_Folder.Store(messageNumber - 1, request);
        }

        /// <summary>
        /// Removes the messages flagged \Deleted.
        /// </summary>
        public void Expunge()
        {
            m_Folder.Expunge();
        }
    }

    /// <summary>
    /// An opened mailbox.
    /// </summary>
    public class ImapMailbox
    {
        internal readonly IMailFolder Folder;

        internal ImapMailbox(IMailFolder folder)
        {
            Folder = folder;
            Exist = folder.Count;
            Messages = new List<ImapMailboxMessage>();
        }

        /// <summary>
        /// The number of messages in the mailbox when it was opened.
        /// </summary>
        public int Exist { get; private set; }

        public List<ImapMailboxMessage> Messages { get; internal set; }
    }

    /// <summary>
    /// One message of a mailbox, as its envelope describes it.
    /// </summary>
    public class ImapMailboxMessage
    {
        internal readonly UniqueId UniqueId;

        internal ImapMailboxMessage(IMessageSummary summary)
        {
            UniqueId = summary.UniqueId;
            Subject = summary.Envelope.Subject;
            Received = summary.InternalDate.Value.LocalDateTime;
            // The server gives the From address here when the message has no Reply-To.
            MailboxAddress replyTo = summary.Envelope.ReplyTo.Mailboxes.FirstOrDefault();
            ReplyTo = replyTo == null ? null : new ImapAddress(replyTo.Address);
            BodyParts = new List<ImapMessageBodyPart>();
        }

        public string Subject { get; private set; }

        /// <summary>
        /// When the server received the message (its INTERNALDATE), in local time.
        /// </summary>
        public DateTime Received { get; private set; }

        public ImapAddress ReplyTo { get; private set; }

        public List<ImapMessageBodyPart> BodyParts { get; internal set; }
    }

    /// <summary>
    /// An e-mail address from a message envelope.
    /// </summary>
    public class ImapAddress
    {
        public ImapAddress(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }
    }

    /// <summary>
    /// One leaf part of a message. Data and DataBinary are empty until ImapCommand.FetchBodyPart.
    /// </summary>
    public class ImapMessageBodyPart
    {
        internal readonly BodyPartBasic Part;

        internal ImapMessageBodyPart(BodyPartBasic part)
        {
            Part = part;
            Attachment = part.IsAttachment;
            FileName = part.FileName;
        }

        /// <summary>
        /// True for a part sent with Content-Disposition: attachment.
        /// </summary>
        public bool Attachment { get; private set; }

        /// <summary>
        /// The file name the sender gave, or null when it gave none.
        /// </summary>
        public string FileName { get; private set; }

        public BodyPartEncoding ContentEncoding { get; internal set; }

        /// <summary>
        /// The content as sent, still in its transfer encoding.
        /// </summary>
        public string Data { get; internal set; }

        /// <summary>
        /// The decoded content.
        /// </summary>
        public byte[] DataBinary { get; internal set; }
    }
}
