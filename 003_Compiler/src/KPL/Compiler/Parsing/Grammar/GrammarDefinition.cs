using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace KPL.Compiler.Parsing.Grammar
{
	/// <summary>
	/// GOLD Grammar.
	/// </summary>
	[Serializable]
	public partial class GrammarDefinition
	{
		private BinaryReader rdr;
		private TokenIdSet counts;
		private List<CharSetMatcher> charSetTable;
		private List<Symbol> symbolTable;
		private List<ProductionEntry> productionTable;
		private List<DfaState> dfaStateTable;
		private List<ParseStateSet> parseStateTable;
		
		private CharPredicate[] charSetPredicates;
		
		/// <summary>
		/// Open a GOLD Parser file (*.cgt) using the stream.
		/// </summary>
		/// <param name="Input">Must be a stream that contains a header.</param>
		public GrammarDefinition(Stream Input)
		{
			LoadTables(Input);
		}

		/// <summary>
		/// Open a GOLD Parser file (*.cgt).
		/// </summary>
		/// <param name="Filename">A path to your *.cgt file.</param>
		public GrammarDefinition(string Filename)
		{
			using (FileStream fs = File.Open(Filename, FileMode.Open, FileAccess.Read))
			{
				LoadTables(fs);
			}
		}

		internal List<ParseStateSet> ParseStateTable
		{
			get
			{
				return parseStateTable;
			}
		}

		internal List<DfaState> DfaStateTable
		{
			get
			{
				return dfaStateTable;
			}
		}

		internal List<ProductionEntry> ProductionTable
		{
			get
			{
				return productionTable;
			}
		}
		
		internal List<Symbol> SymbolTable
		{
			get
			{
				return symbolTable;
			}
		}

		internal CharPredicate[] CharSetPredicates
		{
			get
			{
				return charSetPredicates;
			}
		}

		internal TokenIdSet Counts
		{
			get
			{
				return counts;
			}
		}

		/// <summary>
		/// Checks whether the identifier is a reserved word.
		/// </summary>
		/// <param name="Identifier">The identifier to test.</param>
		/// <returns><b>true</b> if the identifier is reserved.</returns>
		public static bool IsReservedWord(string Identifier)
		{
			// Matches any public field name of ReservedWords, ignoring case, so "IF" and "if" are
			// both reserved.
			Type reservedType = typeof(ReservedWords);
			FieldInfo[] fields = reservedType.GetFields();
			for (int i = 0; i < fields.Length; i++)
			{
				if (string.Compare(Identifier, fields[i].Name, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks the parsed grammar rules to see for a match.
		/// Each matching rule is returned once.
		/// </summary>
		/// <param name="Symbols">The leading symbols to match.</param>
		/// <returns>The matching rules.</returns>
		public ArrayList FindRulesMatching(ArrayList Symbols)
		{
			// Produce a list of those rules that begin with the list of symbols in Rules collection
			ArrayList list = new ArrayList();
			
			// A null or empty symbol list matches no rule and returns an empty list rather than
			// every rule.
			if(Symbols == null || Symbols.Count == 0)
			{
				return list;
			}

			// Keyed by rule text, so a rule found more than once appears only once in the result.
			Hashtable tempTable = new Hashtable();
			
			int cnt;
			int count;
			foreach(ProductionEntry p in productionTable)				
			{
				// Compares only the shorter of the two lengths, so a rule shorter than the symbol
				// list is never indexed past its operands.
				cnt = Math.Min(p.Operands.Count, Symbols.Count);
				  
				count = 0;
				for(int i = 0; i < cnt; i++)
				{
					if(p.Operands[i] != ((Symbol)Symbols[i]).Id)
					{
						break;
					}
					count++;
				}					
			      
				// A rule is included only when every given symbol matches its leading operands.
				if(count == Symbols.Count)
				{
					tempTable[p.RuleKey.ToString()] = p;
				}
			}
			
			foreach(string key in tempTable.Keys)
			{
				list.Add(tempTable[key]);
			}
			
			return list;
		}

		public Parser CreateParser()
		{
			return new Parser(this);
		}

		internal byte PeekByte()
		{
			// PeekChar decodes a character with the reader's encoding, and the result is truncated
			// to a byte.
			return (byte)rdr.PeekChar();
		}
		
		internal RecordType ReadRecordType()
		{
			return (RecordType)rdr.ReadByte();
		}

		/// <summary>
		/// Reads a BinaryReader input stream.
		/// </summary>
		/// <param name="Input">The Input.</param>
		internal void LoadTables(Stream Input)
		{
			// Forces a full collection before loading the large tables, and again once the
			// char-set table is dropped.
			GC.GetTotalMemory(true);
			rdr = new BinaryReader(Input);
			String header = ReadString();
			
			// Rejects the stream before any records are read when the leading null-terminated
			// string does not start with "GOLD".
			if(!header.StartsWith("GOLD"))
			{
				throw new GrammarException(
					StringResources.GetString("Grammar"
					, "InvalidHeader"
					, "The grammar file contained an invalid header: {0}"
					, new object[] { header }));
			}
			
			while(!EOF)
			{
				ReadNext();
			}

			// The error symbol is added last, so its id equals the count of symbols read from the
			// file.
			Symbol errorSymbol = Symbol.ErrorSymbol;
			errorSymbol.SetId(symbolTable.Count);
			symbolTable.Add(errorSymbol);
			
			// One predicate per char set, at the same index, because SymbolEntry looks predicates
			// up by char-set index.
			charSetPredicates = new CharPredicate[charSetTable.Count];
			for(int i = 0; i < charSetTable.Count; i++)
			{
				charSetPredicates[i] = charSetTable[i].GetPredicate();
			}

			//We are done with the initial charSetTable.
			charSetTable = null;

			GC.GetTotalMemory(true);
		}

		internal CharSetMatcher ReadCharSet()
		{
			return new CharSetMatcher(this);
		}

		internal void InitializeTables()
		{
			// The table capacities come from the TokenIdSet counts, so this must run before the
			// records that fill the tables.
			counts = new TokenIdSet(this);
			this.charSetTable = new List<CharSetMatcher>(counts.CharSetCount());
			this.symbolTable = new List<Symbol>(counts.SymbolCount());
			this.productionTable = new List<ProductionEntry>(counts.RuleCount());
			this.dfaStateTable = new List<DfaState>(counts.DfaStateCount());
			this.parseStateTable = new List<ParseStateSet>(counts.LalrStateCount());
		}

		/// <summary>
		/// Utility function to return a Null-Terminated String.
		/// </summary>
		/// <returns>The string read.</returns>
		internal string ReadString()
		{
			StringBuilder result = new StringBuilder();
			// A string entry starts with its type byte 'S'; the table's opening header, at position
			// 0, has none.
			if(rdr.BaseStream.Position > 0)
			{
				ReadEntryType('S');
			}
			// Each character is stored as a 16-bit code, and a code of zero ends the string. For
			// example, the codes 71, 0 give "G".
			UInt16 code = rdr.ReadUInt16();

			while(code != 0)
			{
				result.Append((char)code);
				code = rdr.ReadUInt16();
			}

			return result.ToString();

		}

		internal bool EOF
		{
			get
			{
				// True once the reader is at or past the end of the stream.
				return rdr.BaseStream.Position >= rdr.BaseStream.Length - 0;
			}
		}
	}
}
