/*
 * Writes timestamped, device-tagged lines to one log file per day inside a given directory.
 * GetCurrentFile opens the file on first use. When the calendar date has moved past the open
 * file's date, it disposes that file and opens the next day's. Both of these paths use
 * double-checked locking on the LogWriter instance. WriteFormatedLine fixes the device tag at 20
 * columns, prefixes a timestamp, and flushes after every line while holding a lock on the writer.
 * Each newly opened file starts with a start marker and the executing assembly's version.
 */
using System;
using System.IO;
using System.Reflection;
using CalAppPlatform;

namespace ClientPlatform.Windows
{
    public class LogWriter : ICalLogWriter
    {
        private string fullDirecotryPath = null;
        private LogFileHandle currentWriter = null;

        public LogWriter( string directory )
        {
            this.fullDirecotryPath = directory;
        }

        public int LogLevel
        {
            get;
            set;
        }

        public void WriteLog( string device, string message )
        {
            LogWriter.WriteFormatedLine( GetCurrentFile(), device, message );
        }

        public void WriteLogError( string device, string message )
        {
            LogWriter.WriteFormatedLine( GetCurrentFile(), device, message );
        }

        /// <summary>
        /// The outer checks run without a lock, so the common case of a current file costs no
        /// locking. The same checks are repeated inside the lock so that two threads that both saw
        /// null or a stale date do not each open a handle.
        /// </summary>
        private TextWriter GetCurrentFile()
        {
            // Check to see if we need to create a new file
            if ( currentWriter == null )
            {

                lock ( this )
                {
                    if ( currentWriter == null )
                    {
                        currentWriter = new LogFileHandle( fullDirecotryPath, DateTime.Now );
                    }
                }
            }
            else if ( DateTime.Today != currentWriter.FileDate.Date )
            {
                lock ( this )
                {
                    // This re-check stops a thread that waited on the lock from disposing the
                    // handle another thread has just opened for today.
                    if ( DateTime.Today != currentWriter.FileDate.Date )
                    {
                        // The previous day's file is closed before the new day's is opened.
                        currentWriter.Dispose();
                        currentWriter = new LogFileHandle( fullDirecotryPath, DateTime.Now );
                    }
                }
            }

            return currentWriter.Writer;
        }

        private static void WriteFormatedLine( TextWriter writer, string device, string message )
        {
            lock ( writer )
            {
                // The device tag is truncated to 20 characters and then padded with spaces to 20.
                // For example, "Logger Create" (13 characters) gains 7 trailing spaces, and a
                // 25-character name keeps only its first 20.
                if ( device.Length > 20 )
                {
                    device = device.Substring( 0, 20 );
                }

                device = device.PadRight( 20, ' ' );

                // The line layout is the timestamp, " - ", the padded device, ": ", then the
                // message. The timestamp uses the current culture's universal sortable pattern.
                message = string.Format( "{0} - {1}: {2}", DateTime.Now.ToString( System.Globalization.DateTimeFormatInfo.CurrentInfo.UniversalSortableDateTimePattern ), device, message );

                writer.WriteLine( message );
                // Flushing after each line puts every entry in the file as soon as it is written,
                // at the cost of one disk write per call.
                writer.Flush();
            }
        }

        /// <summary>
        /// Owns one day's writer. FileDate keeps the moment the handle was opened, and
        /// GetCurrentFile compares only its date part with today.
        /// </summary>
        private class LogFileHandle : IDisposable
        {
            private bool _disposed = false;

            public DateTime FileDate
            {
                get;
                private set;
            }

            public TextWriter Writer
            {
                get;
                private set;
            }

            public LogFileHandle( string logDir, DateTime fileDate )
            {
                this.FileDate = fileDate;

                // The name is year, two-digit month and two-digit day followed by ".log".
                // Zero-padding makes the file names sort in date order.
                string fileName = string.Format( "{0}{1}{2}.log", fileDate.Year, fileDate.Month.ToString( "00" ), this.FileDate.Day.ToString( "00" ) );
                string fullName = Path.Combine( logDir, fileName );

                FileInfo info = new FileInfo( fullName );

                // A missing log directory is created before the stream opens, because the
                // StreamWriter constructor fails if the directory is absent.
                if ( !info.Directory.Exists )
                {
                    info.Directory.Create();
                }

                // Opening in append mode means a restart on the same day adds to the existing file
                // instead of overwriting it.
                StreamWriter writer = new StreamWriter( fullName, true );
                // The synchronized wrapper serializes calls on the writer, in addition to the lock
                // taken in WriteFormatedLine.
                this.Writer = TextWriter.Synchronized( writer );

                LogWriter.WriteFormatedLine( this.Writer, "Logger Create", "Starting Logging" );

                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                LogWriter.WriteFormatedLine( this.Writer, "Application Version", version.ToString() );
            }

            public void Dispose()
            {
                Dispose( true );
                GC.SuppressFinalize( this );
            }

            protected virtual void Dispose( bool disposing )
            {
                if ( !this._disposed )
                {
                    // The writer is closed only on an explicit Dispose. From the finalizer, the
                    // handle is just marked disposed, because managed objects it references may
                    // already be finalized.
                    if ( disposing )
                    {
                        if ( this.Writer != null )
                        {
                            this.Writer.Close();
                            this.Writer.Dispose();
                        }
                    }
                    this._disposed = true;
                }
            }

            ~LogFileHandle()
            {
                Dispose( false );
            }
        }
    }
}
