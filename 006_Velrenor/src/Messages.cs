using System;

namespace Velrenor.Messages
{
    /// <summary>
    /// A message from a document to the IDE's windows; Sender is the document it concerns.
    /// </summary>
    class MessageEventArgs : EventArgs
    {
        private SourceDocument sender;

        public MessageEventArgs(SourceDocument sender)
        {
            this.sender = sender;
        }

        public SourceDocument Sender
        {
            get { return sender; }
        }
    }

    /// <summary>
    /// The document was saved to its file.
    /// </summary>
    class FileSavedMessage : MessageEventArgs
    {
        public FileSavedMessage(SourceDocument sender) : base(sender) { }
    }

    /// <summary>
    /// The document's IsDirty changed.
    /// </summary>
    class DirtyChangedMessage : MessageEventArgs
    {
        public DirtyChangedMessage(SourceDocument sender) : base(sender) { }
    }

    /// <summary>
    /// The document's CanUndo or CanRedo may have changed.
    /// </summary>
    class UndoRedoStateMessage : MessageEventArgs
    {
        public UndoRedoStateMessage(SourceDocument sender) : base(sender) { }
    }

    /// <summary>
    /// The document was saved under another file name.
    /// </summary>
    class FilenameChangedMessage : MessageEventArgs
    {
        private string oldFilename;
        private string newFilename;

        public FilenameChangedMessage(SourceDocument sender, string oldFilename, string newFilename)
            : base(sender)
        {
            this.oldFilename = oldFilename;
            this.newFilename = newFilename;
        }

        public string OldFilename
        {
            get { return oldFilename; }
        }

        public string NewFilename
        {
            get { return newFilename; }
        }
    }

    /// <summary>
    /// Asks the IDE to search the Files window's folders; SearchText is the text to find.
    /// </summary>
    class FindInFilesMessage : MessageEventArgs
    {
        private string searchText;

        public FindInFilesMessage(SourceDocument sender, string searchText)
            : base(sender)
        {
            this.searchText = searchText;
        }

        public string SearchText
        {
            get { return searchText; }
        }
    }

    /// <summary>
    /// Hands each message to every window that listens, on the sender's thread.
    /// </summary>
    class MessageService
    {
        public delegate void MessageEventHandler(MessageEventArgs e);

        private static MessageService instance = new MessageService();

        public event MessageEventHandler MessageSent;

        public static MessageService Instance
        {
            get { return instance; }
        }

        public void Send(MessageEventArgs e)
        {
            MessageEventHandler handler = MessageSent;
            if (handler != null)
            {
                handler(e);
            }
        }
    }
}
