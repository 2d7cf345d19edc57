/*
 * Holds an open marker file: FileShare.Read lets other processes read it, and DeleteOnClose
 * removes it once the stream closes.
 */
using System.IO;
using System;

namespace RenvaLin
{
    class MarkerFile {
        private FileStream myStream;

        public MarkerFile(String fileName) {
            myStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, 4096,
                                    FileOptions.RandomAccess | FileOptions.DeleteOnClose);
        }

        public void write(String text)
        {
            // The writer is flushed but not disposed, because disposing it would close myStream
            // and delete the file.
            StreamWriter writer = new StreamWriter(myStream);
            writer.Write(text);
            writer.Flush();
        }
    }
}
