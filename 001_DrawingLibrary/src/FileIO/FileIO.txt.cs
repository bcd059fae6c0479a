/*
 * Wraps a TextWriter or TextReader so a script can write or read a text file by name. The name is
 * resolved through FileIO.FindFile, and when that returns an empty string the file goes in the
 * media working folder instead. Each wrapper holds one stream field. Close, Dispose and the
 * finalizer release that stream and set the field to null. After that IsOpen is false and the read
 * and write calls throw a "File not open" error. The internal constructors adopt a stream that is
 * already open instead of opening a file.
 */
using System;
using System.IO;
using KPL.Core.Libraries;

using KPL.Extensibility;

namespace FileIO
{
	[ExtensionAttribute]
	[NamespaceAlias("FileIO")]
	public class TextOutputFile : IDisposable
	{
		internal TextWriter writer = null;
		internal string fileName;
		internal bool appendMode;


		public TextOutputFile()
		{
		}

		public TextOutputFile(string Filename)
		{
			string FilePath = FileIO.FindFile(Filename);

			// An empty result means the name was not found. Only the bare file name is kept and
			// placed in the working folder, so any directory part of Filename is dropped.
			if(FilePath == "")
				FilePath = Path.Combine(MediaHelper.WorkingFolder, Path.GetFileName(Filename));

			// An existing file is deleted first, so this constructor always starts an empty file
			// and appendMode stays false.
			if(File.Exists(FilePath))
				File.Delete(FilePath);
			fileName = Path.GetFileName(FilePath);
			writer = File.CreateText(FilePath);
		}

		/// <summary>
		/// Adopts an open writer without touching the file system, and fileName keeps only the name
		/// part.
		/// </summary>
		internal TextOutputFile(string Filename, TextWriter Writer, bool Append)
		{
			this.writer = Writer;
			this.fileName = Path.GetFileName(Filename);
			this.appendMode = Append;
		}

		~TextOutputFile()
		{
			// Exceptions from Close during finalization are swallowed so they never escape the
			// finalizer.
			try
			{
				((IDisposable)this).Dispose();
			}
			catch
			{}
		}

		public string Filename
		{
			get
			{
				return this.fileName;
			}
		}

		public bool AppendMode
		{
			get
			{
				return this.appendMode;
			}
		}

		public bool IsOpen
		{
			get
			{
				return (this.writer != null) ? true : false;
			}
		}

		public void Close()
		{
			// Closing an already closed file is silent: the throw below is caught and, because
			// writer is null, not rethrown. If writer.Close itself fails, writer is cleared and
			// the error propagates.
			try
			{
				if(this.writer != null)
				{
					this.writer.Close();
					this.writer = null;
				}
				else
				{
					throw new Exception(ResourceStrings.GetFormattedMessage("TextOutputFile", "FileNotOpen", "File not open"));
				}
			}
			catch 
			{
				if(this.writer != null)
				{
					this.writer = null;
					throw;
				}
			}
		}
		public void Write(string Text)
		{
			if(this.writer != null)
				this.writer.Write(Text);
			else
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("TextOutputFile", "FileNotOpen", "File not open"));
			}
		}

		public void WriteLine(string Text)
		{
			if(this.writer != null)
				this.writer.WriteLine(Text);
			else
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("TextOutputFile", "FileNotOpen", "File not open"));
			}
		}
		void IDisposable.Dispose()
		{
			if(this.writer != null)
				this.Close();
		}
	}
	[ExtensionAttribute]
	[NamespaceAlias("FileIO")]
	public class TextInputFile : IDisposable
	{
		internal String fileName;
		internal TextReader reader = null;

		public TextInputFile()
		{
		}

		public TextInputFile(String Filename)
		{
			string FilePath = FileIO.FindFile(Filename);

			if(FilePath == "")
				FilePath = Path.Combine(MediaHelper.WorkingFolder, Path.GetFileName(Filename));

			// Unlike the output file, a missing input file is an error rather than being created.
			if(!File.Exists(FilePath))
				throw new Exception(ResourceStrings.GetFormattedMessage("TextInputFile", "FileNotFound", "File '{0}' does not exist", Filename));

			this.fileName = Path.GetFileName(FilePath);

			reader = File.OpenText(FilePath);
		}

		internal TextInputFile(string filename, TextReader Reader)
		{
			this.fileName = Path.GetFileName(filename);
			this.reader = Reader;
		}

		~TextInputFile()
		{
			((IDisposable)this).Dispose();
		}

		public string Filename
		{
			get
			{
				return this.fileName;
			}
		}

		public bool EndOfFile
		{
			get
			{
				// A closed file reads as at end, so a loop testing EndOfFile stops instead of
				// throwing. Peek returning -1 means no characters remain.
				if(!this.IsOpen)
					return true;
				return reader.Peek() == -1;
			}
		}

		public System.Boolean IsOpen
		{
			get
			{
				return (reader != null) ? true : false;
			}
		}

		#region Read Functions

		public System.String ReadLine()
		{
			// TextReader.ReadLine returns null once the end of the file is reached.
			if(reader != null)
				return reader.ReadLine();
			else
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("TextInputFile", "FileNotOpen", "File not open"));
			}
		}

		public String ReadToEnd()
		{
			if(reader != null)
				return reader.ReadToEnd();
			else
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("TextInputFile", "FileNotOpen", "File not open"));
			}
		}

		#endregion

		public void Close()
		{
			// Every exception is swallowed here, including the not-open case, so Close never
			// throws.
			try
			{
				if(reader != null)
				{
					reader.Close();
					reader = null;
				}
				else
				{
					throw new Exception(ResourceStrings.GetFormattedMessage("TextInputFile", "FileNotOpen", "File not open"));
				}
			}
			catch 
			{}
		}

		void IDisposable.Dispose()
		{
			if(reader != null)
				this.Close();
		}
	}
}
