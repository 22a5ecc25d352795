/*
 * Buffers text and, on disposal, sends it as one entry to FolderScaner.Logger with a level and an
 * optional exception.
 */
using System;
using System.IO;

namespace SLFolderScaner {
    sealed class LogWriter : StringWriter {

        public LogWriter() {
            // Entries are written at the Activities level unless the caller changes LogEventType
            // before disposal.
            this.LogEventType = LogEventType.Activities;
        }

        public string sourceFileName { get; set; }
        public LogEventType LogEventType { get; set; }
        public Exception Exception { get; set; }

        protected override void Dispose(bool disposing) {
            // Only explicit disposal logs; a call with false writes nothing.
            if(disposing) {

                string str = base.ToString();

                // An exception with no text still produces an entry.
                if(!String.IsNullOrEmpty(str)
                   || (Exception != default(Exception))) {

                    FolderScaner.Logger.WriteEntry(
                            this.LogEventType,
                            str,
                            this.Exception
                        );

                }

            }

            base.Dispose(disposing);
        }

    }

}
