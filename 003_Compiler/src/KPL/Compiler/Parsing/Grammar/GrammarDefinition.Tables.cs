using System;
using System.IO;

namespace KPL.Compiler.Parsing.Grammar
{
	/// <summary>
	/// The record readers of the compiled grammar table (GOLD CGT v1). A record is 'M', the number
	/// of its entries, then the entries; each entry is a type byte ('b' byte, 'B' boolean, 'I'
	/// 16-bit integer, 'S' string, 'E' empty) and its value. The first entry is the record type.
	/// </summary>
	public partial class GrammarDefinition
	{
		private GrammarHeader header;
		private DfaTable dfa;
		private int startStateIndex;

		internal GrammarHeader Header
		{
			get { return header; }
		}

		/// <summary>
		/// The scanner's states.
		/// </summary>
		internal DfaTable DFA
		{
			get { return dfa; }
		}

		/// <summary>
		/// The LALR state the parser starts in.
		/// </summary>
		internal int StartStateIndex
		{
			get { return startStateIndex; }
		}

		internal void ReadNext()
		{
			byte marker = rdr.ReadByte();
			if (marker != (byte)'M')
			{
				throw new GrammarException(
					StringResources.GetString("Grammar", "InvalidRecord", "The grammar file contains an invalid record at {0}",
					new object[] { rdr.BaseStream.Position - 1 }));
			}
			int count = rdr.ReadUInt16();
			rdr.ReadByte(); // the entry type of the record type: 'b'
			RecordType type = ReadRecordType();

			switch (type)
			{
				case RecordType.Parameters:
					header = new GrammarHeader(this);
					break;
				case RecordType.TableCounts:
					InitializeTables();
					dfa = new DfaTable(this);
					break;
				case RecordType.Initial:
					dfa.InitialState = ReadInt32();
					startStateIndex = ReadInt32();
					break;
				case RecordType.CharSet:
					charSetTable.Add(ReadCharSet());
					break;
				case RecordType.Symbol:
					symbolTable.Add(new Symbol(this));
					break;
				case RecordType.Rule:
					productionTable.Add(new ProductionEntry(this, count));
					break;
				case RecordType.DFAState:
					dfaStateTable.Add(new DfaState(this, count));
					break;
				case RecordType.LALRState:
					parseStateTable.Add(new ParseStateSet(this, count));
					break;
				default:
					// a record this reader does not use: skip its entries
					for (int i = 1; i < count; i++)
					{
						SkipEntry();
					}
					break;
			}
		}

		internal int ReadInt32()
		{
			ReadEntryType('I');
			return rdr.ReadUInt16();
		}

		internal bool ReadBoolean()
		{
			ReadEntryType('B');
			return rdr.ReadByte() != 0;
		}

		/// <summary>
		/// Reads an empty entry, which the table uses as a placeholder.
		/// </summary>
		internal void ReadEmpty()
		{
			ReadEntryType('E');
		}

		private void ReadEntryType(char expected)
		{
			byte type = rdr.ReadByte();
			if (type != (byte)expected)
			{
				throw new GrammarException(
					StringResources.GetString("Grammar", "InvalidEntry", "The grammar file has a '{0}' entry where '{1}' was expected, at {2}",
					new object[] { (char)type, expected, rdr.BaseStream.Position - 1 }));
			}
		}

		private void SkipEntry()
		{
			switch ((char)rdr.ReadByte())
			{
				case 'b':
				case 'B':
					rdr.ReadByte();
					break;
				case 'I':
					rdr.ReadUInt16();
					break;
				case 'S':
					while (rdr.ReadUInt16() != 0)
					{
					}
					break;
			}
		}
	}
}
