// GrammarCompiler: reads a grammar in GOLD's .grm notation and writes
//  - the compiled table as GOLD CGT v1 records (the DFA of the terminals and the LALR(1) states),
//  - SymbolKey.g.cs and RuleKey.g.cs, numbered as the table is,
//  - ReservedWords.g.cs, one public field per keyword.
// Usage: GrammarCompiler <grammar.grm> <output folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

static class GrammarCompiler
{
	static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: GrammarCompiler <grammar.grm> <output folder>");
			return 2;
		}
		try
		{
			Grammar g = GrmReader.Read(File.ReadAllText(args[0]));
			Directory.CreateDirectory(args[1]);
			Dfa dfa = Dfa.Build(g);
			Lalr lalr = Lalr.Build(g);
			File.WriteAllBytes(Path.Combine(args[1], "KPL.cgt"), CgtWriter.Write(g, dfa, lalr));
			SourceWriter.Write(g, args[1]);
			Console.WriteLine("GrammarCompiler: {0} symbols, {1} rules, {2} DFA states, {3} LALR states",
				g.Symbols.Count, g.Rules.Count, dfa.States.Count, lalr.States.Count);
			return 0;
		}
		catch (GrammarError e)
		{
			Console.Error.WriteLine(args[0] + ": error: " + e.Message);
			return 1;
		}
	}
}

class GrammarError : Exception
{
	public GrammarError(string message) : base(message) { }
}

// ------------------------------------------------------------------ grammar model

enum Kind { NonTerminal = 0, Terminal = 1, Whitespace = 2, EndOfFile = 3, CommentStart = 4, CommentEnd = 5, CommentLine = 6, Error = 7 }

class GSymbol
{
	public string Name;      // as written in the grammar: End, (, Comment Line, Program
	public string KeyName;   // the SymbolKey member name
	public Kind Kind;
	public int Index;
	public Regex Pattern;    // terminals only
	public bool IsLiteral;   // a fixed string: wins over a pattern in the DFA
	public override string ToString() { return Kind == Kind.NonTerminal ? "<" + Name + ">" : Name; }
}

class Rule
{
	public int Index;
	public GSymbol Head;
	public List<GSymbol> Parts = new List<GSymbol>();
	public override string ToString() { return Head + " ::= " + string.Join(" ", Parts); }
}

class Grammar
{
	public Dictionary<string, string> Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	public List<GSymbol> Symbols = new List<GSymbol>();
	public List<Rule> Rules = new List<Rule>();
	public GSymbol Start;
	public bool CaseSensitive;
	public GSymbol Eof, Error;
}

// ------------------------------------------------------------------ character sets

class CharSet
{
	// sorted, disjoint, inclusive ranges
	public List<int[]> Ranges = new List<int[]>();

	public static CharSet Of(IEnumerable<int> chars)
	{
		CharSet s = new CharSet();
		foreach (int c in chars.Distinct().OrderBy(x => x))
		{
			if (s.Ranges.Count > 0 && s.Ranges[s.Ranges.Count - 1][1] == c - 1)
				s.Ranges[s.Ranges.Count - 1][1] = c;
			else
				s.Ranges.Add(new int[] { c, c });
		}
		return s;
	}

	public static CharSet Range(int from, int to)
	{
		CharSet s = new CharSet();
		s.Ranges.Add(new int[] { from, to });
		return s;
	}

	public IEnumerable<int> Chars()
	{
		foreach (int[] r in Ranges)
			for (int c = r[0]; c <= r[1]; c++)
				yield return c;
	}

	public bool Contains(int c)
	{
		foreach (int[] r in Ranges)
			if (c >= r[0] && c <= r[1])
				return true;
		return false;
	}

	public CharSet Union(CharSet o) { return Of(Chars().Concat(o.Chars())); }
	public CharSet Minus(CharSet o) { return Of(Chars().Where(c => !o.Contains(c))); }
}

// ------------------------------------------------------------------ regular expressions

abstract class Regex { }
class RxSet : Regex { public CharSet Set; }
class RxSeq : Regex { public List<Regex> Items = new List<Regex>(); }
class RxAlt : Regex { public List<Regex> Items = new List<Regex>(); }
class RxRepeat : Regex { public Regex Item; public char Op; }

// ------------------------------------------------------------------ .grm reader

static class GrmReader
{
	static Dictionary<string, CharSet> sets;

	public static Grammar Read(string text)
	{
		Grammar g = new Grammar();
		sets = PredefinedSets();
		Dictionary<string, GSymbol> terminals = new Dictionary<string, GSymbol>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, GSymbol> nonterminals = new Dictionary<string, GSymbol>(StringComparer.OrdinalIgnoreCase);
		List<string> ruleText = new List<string>();

		foreach (string statement in Statements(text))
		{
			if (statement.StartsWith("\""))
			{
				int close = statement.IndexOf('"', 1);
				string name = statement.Substring(1, close - 1);
				string value = statement.Substring(statement.IndexOf('=', close) + 1).Trim().Trim('\'');
				g.Parameters[name] = value;
			}
			else if (statement.StartsWith("{"))
			{
				int close = statement.IndexOf('}');
				string name = statement.Substring(1, close - 1);
				sets[name] = ParseSetExpression(statement.Substring(statement.IndexOf('=', close) + 1));
			}
			else if (statement.StartsWith("<"))
			{
				ruleText.Add(statement);
			}
			else
			{
				int eq = statement.IndexOf('=');
				if (eq < 0)
					throw new GrammarError("cannot read: " + statement);
				string name = statement.Substring(0, eq).Trim();
				g.CaseSensitive = IsTrue(g, "Case Sensitive");
				int pos = 0;
				string body = statement.Substring(eq + 1);
				GSymbol t = new GSymbol { Name = name, Kind = Kind.Terminal };
				t.Pattern = ParseRegex(body, ref pos, g.CaseSensitive);
				t.IsLiteral = body.Trim().StartsWith("'") && body.Trim().EndsWith("'") && body.Trim().Count(c => c == '\'') == 2;
				if (name == "Whitespace") t.Kind = Kind.Whitespace;
				else if (name == "Comment Line") t.Kind = Kind.CommentLine;
				else if (name == "Comment Start") t.Kind = Kind.CommentStart;
				else if (name == "Comment End") t.Kind = Kind.CommentEnd;
				terminals[name] = t;
			}
		}
		g.CaseSensitive = IsTrue(g, "Case Sensitive");

		// Rules: heads first, so that every <Name> can be resolved.
		List<KeyValuePair<string, List<string>>> parsed = new List<KeyValuePair<string, List<string>>>();
		foreach (string statement in ruleText)
		{
			int def = statement.IndexOf("::=");
			string head = statement.Substring(0, def).Trim().Trim('<', '>');
			if (!nonterminals.ContainsKey(head))
				nonterminals[head] = new GSymbol { Name = head, Kind = Kind.NonTerminal };
			foreach (string alternative in SplitAlternatives(statement.Substring(def + 3)))
				parsed.Add(new KeyValuePair<string, List<string>>(head, Tokens(alternative)));
		}
		foreach (KeyValuePair<string, List<string>> p in parsed)
		{
			Rule r = new Rule { Head = nonterminals[p.Key] };
			foreach (string token in p.Value)
			{
				if (token.StartsWith("<"))
				{
					string name = token.Trim('<', '>');
					if (!nonterminals.ContainsKey(name))
						throw new GrammarError("<" + name + "> is used but has no rules");
					r.Parts.Add(nonterminals[name]);
				}
				else if (token.StartsWith("'"))
				{
					string literal = token.Substring(1, token.Length - 2).Replace("''", "'");
					GSymbol t;
					if (!terminals.TryGetValue(literal, out t))
					{
						int pos = 0;
						t = new GSymbol { Name = literal, Kind = Kind.Terminal, IsLiteral = true };
						t.Pattern = ParseRegex(token, ref pos, g.CaseSensitive);
						terminals[literal] = t;
					}
					r.Parts.Add(t);
				}
				else
				{
					GSymbol t;
					if (!terminals.TryGetValue(token, out t))
						throw new GrammarError("terminal " + token + " is not defined");
					r.Parts.Add(t);
				}
			}
			g.Rules.Add(r);
		}

		string startName;
		if (!g.Parameters.TryGetValue("Start Symbol", out startName))
			throw new GrammarError("\"Start Symbol\" is missing");
		g.Start = nonterminals[startName.Trim('<', '>')];

		// Numbering as GOLD does it: the special symbols, then the terminals, then the
		// nonterminals, each group by name.
		g.Eof = new GSymbol { Name = "EOF", Kind = Kind.EndOfFile };
		g.Error = new GSymbol { Name = "Error", Kind = Kind.Error };
		g.Symbols.Add(g.Eof);
		g.Symbols.Add(g.Error);
		g.Symbols.AddRange(terminals.Values.Where(t => t.Kind != Kind.Terminal).OrderBy(t => t.Kind == Kind.Whitespace ? 0 : 1).ThenBy(t => t.Name, StringComparer.Ordinal));
		g.Symbols.AddRange(terminals.Values.Where(t => t.Kind == Kind.Terminal).OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase));
		g.Symbols.AddRange(nonterminals.Values.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase));
		for (int i = 0; i < g.Symbols.Count; i++)
			g.Symbols[i].Index = i;
		for (int i = 0; i < g.Rules.Count; i++)
			g.Rules[i].Index = i;

		HashSet<string> used = new HashSet<string>(StringComparer.Ordinal);
		foreach (GSymbol s in g.Symbols.Where(s => s.Kind != Kind.NonTerminal))
		{
			s.KeyName = KeyName(s);
			if (!used.Add(s.KeyName))
				throw new GrammarError("two terminals are named " + s.KeyName);
		}
		foreach (GSymbol s in g.Symbols.Where(s => s.Kind == Kind.NonTerminal))
		{
			s.KeyName = s.Name.Replace(" ", "");
			if (used.Contains(s.KeyName))
				s.KeyName += "2";
			if (!used.Add(s.KeyName))
				throw new GrammarError("two symbols are named " + s.KeyName);
		}
		return g;
	}

	static bool IsTrue(Grammar g, string name)
	{
		string v;
		return g.Parameters.TryGetValue(name, out v) && v.Equals("True", StringComparison.OrdinalIgnoreCase);
	}

	static readonly Dictionary<string, string> punctuation = new Dictionary<string, string>
	{
		{ "(", "LParen" }, { ")", "RParen" }, { "[", "LBracket" }, { "]", "RBracket" },
		{ "{", "LBrace" }, { "}", "RBrace" }, { ",", "Comma" }, { ".", "Dot" },
		{ "=", "Eq" }, { "<>", "LtGt" }, { "<", "Lt" }, { ">", "Gt" }, { "<=", "LtEq" },
		{ ">=", "GtEq" }, { "+", "Plus" }, { "-", "Minus" }, { "*", "Times" }, { "/", "Div" }
	};

	static string KeyName(GSymbol s)
	{
		string name;
		if (punctuation.TryGetValue(s.Name, out name))
			return name;
		name = s.Name.Replace(" ", "");
		if (name.Length == 0 || !(char.IsLetter(name[0]) || name[0] == '_') || !name.All(c => char.IsLetterOrDigit(c) || c == '_'))
			throw new GrammarError("no SymbolKey name for terminal '" + s.Name + "'");
		return name;
	}

	// Splits the text into statements: a line that starts with '|' continues the one before.
	static IEnumerable<string> Statements(string text)
	{
		StringBuilder current = null;
		foreach (string raw in text.Replace("\r", "").Split('\n'))
		{
			string line = StripComment(raw).Trim();
			if (line.Length == 0)
				continue;
			if (line.StartsWith("|") && current != null)
			{
				current.Append(' ').Append(line);
				continue;
			}
			if (current != null)
				yield return current.ToString();
			current = new StringBuilder(line);
		}
		if (current != null)
			yield return current.ToString();
	}

	static string StripComment(string line)
	{
		bool quote = false, bracket = false;
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			if (c == '\'' && !bracket) quote = !quote;
			else if (c == '[' && !quote) bracket = true;
			else if (c == ']' && !quote) bracket = false;
			else if (c == '!' && !quote && !bracket) return line.Substring(0, i);
		}
		return line;
	}

	static List<string> SplitAlternatives(string text)
	{
		List<string> result = new List<string>();
		StringBuilder current = new StringBuilder();
		bool quote = false;
		foreach (char c in text)
		{
			if (c == '\'') quote = !quote;
			if (c == '|' && !quote)
			{
				result.Add(current.ToString());
				current.Clear();
			}
			else
				current.Append(c);
		}
		result.Add(current.ToString());
		return result;
	}

	static List<string> Tokens(string alternative)
	{
		List<string> result = new List<string>();
		int i = 0;
		while (i < alternative.Length)
		{
			char c = alternative[i];
			if (char.IsWhiteSpace(c)) { i++; continue; }
			int start = i;
			if (c == '<')
				i = alternative.IndexOf('>', i) + 1;
			else if (c == '\'')
			{
				i++;
				while (true)
				{
					if (alternative[i] == '\'' && i + 1 < alternative.Length && alternative[i + 1] == '\'') { i += 2; continue; }
					if (alternative[i] == '\'') { i++; break; }
					i++;
				}
			}
			else
				while (i < alternative.Length && !char.IsWhiteSpace(alternative[i])) i++;
			result.Add(alternative.Substring(start, i - start));
		}
		return result;
	}

	static Dictionary<string, CharSet> PredefinedSets()
	{
		Dictionary<string, CharSet> d = new Dictionary<string, CharSet>(StringComparer.OrdinalIgnoreCase);
		d["HT"] = CharSet.Of(new[] { 9 });
		d["LF"] = CharSet.Of(new[] { 10 });
		d["VT"] = CharSet.Of(new[] { 11 });
		d["FF"] = CharSet.Of(new[] { 12 });
		d["CR"] = CharSet.Of(new[] { 13 });
		d["Space"] = CharSet.Of(new[] { 32 });
		d["NBSP"] = CharSet.Of(new[] { 160 });
		d["Digit"] = CharSet.Range('0', '9');
		d["Letter"] = CharSet.Of(Enumerable.Range(0, 256).Where(c => char.IsLetter((char)c)));
		d["Alphanumeric"] = d["Letter"].Union(d["Digit"]);
		d["Printable"] = CharSet.Range(32, 126).Union(CharSet.Range(160, 255));
		d["Whitespace"] = CharSet.Of(new[] { 9, 10, 11, 12, 13, 32, 160 });
		return d;
	}

	static CharSet ParseSetExpression(string text)
	{
		CharSet result = null;
		char op = '+';
		int i = 0;
		while (i < text.Length)
		{
			char c = text[i];
			if (char.IsWhiteSpace(c)) { i++; continue; }
			if (c == '+' || c == '-') { op = c; i++; continue; }
			CharSet item;
			if (c == '{')
			{
				int close = text.IndexOf('}', i);
				string name = text.Substring(i + 1, close - i - 1);
				if (!sets.TryGetValue(name, out item))
					throw new GrammarError("set {" + name + "} is not defined");
				i = close + 1;
			}
			else if (c == '[')
			{
				int close = text.IndexOf(']', i + 1);
				item = CharSet.Of(text.Substring(i + 1, close - i - 1).Select(ch => (int)ch));
				i = close + 1;
			}
			else
				throw new GrammarError("cannot read set: " + text);
			result = result == null ? item : (op == '+' ? result.Union(item) : result.Minus(item));
		}
		return result;
	}

	// regex := seq ('|' seq)* ; seq := item* ; item := atom ('*'|'+'|'?')?
	static Regex ParseRegex(string text, ref int pos, bool caseSensitive)
	{
		RxAlt alt = new RxAlt();
		alt.Items.Add(ParseSeq(text, ref pos, caseSensitive));
		while (pos < text.Length && text[pos] == '|')
		{
			pos++;
			alt.Items.Add(ParseSeq(text, ref pos, caseSensitive));
		}
		return alt.Items.Count == 1 ? alt.Items[0] : alt;
	}

	static Regex ParseSeq(string text, ref int pos, bool caseSensitive)
	{
		RxSeq seq = new RxSeq();
		while (pos < text.Length)
		{
			char c = text[pos];
			if (char.IsWhiteSpace(c)) { pos++; continue; }
			if (c == '|' || c == ')')
				break;
			Regex atom;
			if (c == '(')
			{
				pos++;
				atom = ParseRegex(text, ref pos, caseSensitive);
				if (pos >= text.Length || text[pos] != ')')
					throw new GrammarError("missing ) in " + text);
				pos++;
			}
			else if (c == '{' || c == '[')
			{
				int close = text.IndexOf(c == '{' ? '}' : ']', pos + 1);
				atom = new RxSet { Set = ParseSetExpression(text.Substring(pos, close - pos + 1)) };
				pos = close + 1;
			}
			else if (c == '\'')
			{
				StringBuilder literal = new StringBuilder();
				pos++;
				while (true)
				{
					if (pos >= text.Length)
						throw new GrammarError("unclosed literal in " + text);
					if (text[pos] == '\'' && pos + 1 < text.Length && text[pos + 1] == '\'') { literal.Append('\''); pos += 2; continue; }
					if (text[pos] == '\'') { pos++; break; }
					literal.Append(text[pos++]);
				}
				RxSeq chars = new RxSeq();
				foreach (char ch in literal.ToString())
				{
					if (!caseSensitive && char.ToUpperInvariant(ch) != char.ToLowerInvariant(ch))
						chars.Items.Add(new RxSet { Set = CharSet.Of(new int[] { char.ToUpperInvariant(ch), char.ToLowerInvariant(ch) }) });
					else
						chars.Items.Add(new RxSet { Set = CharSet.Of(new int[] { ch }) });
				}
				atom = chars;
			}
			else
				throw new GrammarError("cannot read expression: " + text);
			if (pos < text.Length && (text[pos] == '*' || text[pos] == '+' || text[pos] == '?'))
				atom = new RxRepeat { Item = atom, Op = text[pos++] };
			seq.Items.Add(atom);
		}
		return seq;
	}
}

// ------------------------------------------------------------------ DFA of the terminals

class Dfa
{
	class NState { public List<KeyValuePair<CharSet, NState>> Edges = new List<KeyValuePair<CharSet, NState>>(); public List<NState> Eps = new List<NState>(); public GSymbol Accept; public int Id; }

	public class DState { public int Index; public GSymbol Accept; public List<KeyValuePair<int, int>> Edges = new List<KeyValuePair<int, int>>(); }

	public List<DState> States = new List<DState>();
	public List<CharSet> CharSets = new List<CharSet>();
	List<NState> nfa = new List<NState>();

	NState New() { NState s = new NState { Id = nfa.Count }; nfa.Add(s); return s; }

	// Thompson construction: returns the end state of the fragment that starts at start.
	NState Add(Regex rx, NState start)
	{
		if (rx is RxSet)
		{
			NState end = New();
			start.Edges.Add(new KeyValuePair<CharSet, NState>(((RxSet)rx).Set, end));
			return end;
		}
		if (rx is RxSeq)
		{
			NState cur = start;
			foreach (Regex item in ((RxSeq)rx).Items)
				cur = Add(item, cur);
			return cur;
		}
		if (rx is RxAlt)
		{
			NState end = New();
			foreach (Regex item in ((RxAlt)rx).Items)
			{
				NState s = New();
				start.Eps.Add(s);
				Add(item, s).Eps.Add(end);
			}
			return end;
		}
		RxRepeat rep = (RxRepeat)rx;
		NState inner = New();
		NState after = New();
		start.Eps.Add(inner);
		NState innerEnd = Add(rep.Item, inner);
		innerEnd.Eps.Add(after);
		if (rep.Op != '+') start.Eps.Add(after);
		if (rep.Op != '?') innerEnd.Eps.Add(inner);
		return after;
	}

	SortedSet<int> Closure(IEnumerable<int> states)
	{
		SortedSet<int> result = new SortedSet<int>(states);
		Stack<int> work = new Stack<int>(result);
		while (work.Count > 0)
			foreach (NState n in nfa[work.Pop()].Eps)
				if (result.Add(n.Id))
					work.Push(n.Id);
		return result;
	}

	public static Dfa Build(Grammar g)
	{
		Dfa d = new Dfa();
		NState root = d.New();
		foreach (GSymbol t in g.Symbols.Where(s => s.Pattern != null))
		{
			NState start = d.New();
			root.Eps.Add(start);
			d.Add(t.Pattern, start).Accept = t;
		}

		// Split the character space into classes that no edge set cuts.
		SortedSet<int> bounds = new SortedSet<int> { 0, 0x10000 };
		foreach (NState n in d.nfa)
			foreach (KeyValuePair<CharSet, NState> e in n.Edges)
				foreach (int[] r in e.Key.Ranges)
				{
					bounds.Add(r[0]);
					bounds.Add(r[1] + 1);
				}
		List<int> b = bounds.ToList();

		Dictionary<string, DState> known = new Dictionary<string, DState>();
		List<SortedSet<int>> members = new List<SortedSet<int>>();
		Queue<DState> work = new Queue<DState>();
		Func<SortedSet<int>, DState> intern = set =>
		{
			string key = string.Join(",", set);
			DState ds;
			if (known.TryGetValue(key, out ds))
				return ds;
			ds = new DState { Index = d.States.Count };
			List<GSymbol> accepts = set.Select(i => d.nfa[i].Accept).Where(a => a != null).Distinct().ToList();
			if (accepts.Count > 0)
			{
				List<GSymbol> best = accepts.Where(a => a.IsLiteral).ToList();
				if (best.Count == 0) best = accepts;
				if (best.Count > 1)
					throw new GrammarError("the terminals " + string.Join(", ", best) + " match the same text");
				ds.Accept = best[0];
			}
			known[key] = ds;
			d.States.Add(ds);
			members.Add(set);
			work.Enqueue(ds);
			return ds;
		};
		intern(d.Closure(new[] { root.Id }));
		while (work.Count > 0)
		{
			DState ds = work.Dequeue();
			SortedSet<int> set = members[ds.Index];
			Dictionary<int, List<int[]>> byTarget = new Dictionary<int, List<int[]>>();
			for (int k = 0; k + 1 < b.Count; k++)
			{
				int lo = b[k];
				List<int> next = new List<int>();
				foreach (int i in set)
					foreach (KeyValuePair<CharSet, NState> e in d.nfa[i].Edges)
						if (e.Key.Contains(lo))
							next.Add(e.Value.Id);
				if (next.Count == 0)
					continue;
				DState target = intern(d.Closure(next));
				if (!byTarget.ContainsKey(target.Index))
					byTarget[target.Index] = new List<int[]>();
				byTarget[target.Index].Add(new int[] { lo, b[k + 1] - 1 });
			}
			foreach (KeyValuePair<int, List<int[]>> e in byTarget.OrderBy(x => x.Key))
			{
				CharSet cs = new CharSet { Ranges = e.Value };
				cs = CharSet.Of(cs.Chars());
				string key = Key(cs);
				int index = d.CharSets.FindIndex(x => Key(x) == key);
				if (index < 0)
				{
					index = d.CharSets.Count;
					d.CharSets.Add(cs);
				}
				ds.Edges.Add(new KeyValuePair<int, int>(index, e.Key));
			}
		}
		return d;
	}

	static string Key(CharSet cs) { return string.Join(";", cs.Ranges.Select(r => r[0] + "-" + r[1])); }
}

// ------------------------------------------------------------------ LALR(1) states

class Lalr
{
	public const int Shift = 1, Reduce = 2, Goto = 3, Accept = 4;

	public class State
	{
		public int Index;
		public List<int> Kernel;                                       // items: rule * 64 + dot
		public Dictionary<int, HashSet<int>> Items = new Dictionary<int, HashSet<int>>(); // item -> lookahead symbols
		public Dictionary<int, int> Next = new Dictionary<int, int>(); // symbol -> state
		public List<int[]> Actions = new List<int[]>();                // symbol, action, target
	}

	public List<State> States = new List<State>();
	List<Rule> rules;
	Grammar g;
	Dictionary<GSymbol, bool> nullable = new Dictionary<GSymbol, bool>();
	Dictionary<GSymbol, HashSet<int>> first = new Dictionary<GSymbol, HashSet<int>>();

	int RuleCount { get { return rules.Count; } }
	List<GSymbol> Parts(int rule) { return rules[rule].Parts; }

	public static Lalr Build(Grammar g)
	{
		Lalr l = new Lalr { g = g };
		l.rules = new List<Rule>(g.Rules);
		// the augmented rule S' ::= <Start>, which is never written
		Rule augmented = new Rule { Index = -1, Head = new GSymbol { Name = "S'", Kind = Kind.NonTerminal, Index = -1 } };
		augmented.Parts.Add(g.Start);
		l.rules.Add(augmented);
		l.ComputeFirst();
		l.BuildStates();
		l.ComputeLookaheads();
		l.BuildActions();
		return l;
	}

	void ComputeFirst()
	{
		foreach (GSymbol s in g.Symbols)
		{
			nullable[s] = false;
			first[s] = new HashSet<int>();
			if (s.Kind != Kind.NonTerminal)
				first[s].Add(s.Index);
		}
		bool changed = true;
		while (changed)
		{
			changed = false;
			foreach (Rule r in g.Rules)
			{
				bool allNullable = true;
				foreach (GSymbol p in r.Parts)
				{
					foreach (int t in first[p])
						changed |= first[r.Head].Add(t);
					if (!nullable[p]) { allNullable = false; break; }
				}
				if (allNullable && !nullable[r.Head])
				{
					nullable[r.Head] = true;
					changed = true;
				}
			}
		}
	}

	List<int> Closure0(IEnumerable<int> kernel)
	{
		List<int> items = new List<int>(kernel);
		HashSet<int> seen = new HashSet<int>(items);
		for (int i = 0; i < items.Count; i++)
		{
			int rule = items[i] / 64, dot = items[i] % 64;
			if (dot < Parts(rule).Count && Parts(rule)[dot].Kind == Kind.NonTerminal)
				foreach (Rule r in g.Rules)
					if (r.Head == Parts(rule)[dot] && seen.Add(r.Index * 64))
						items.Add(r.Index * 64);
		}
		return items;
	}

	void BuildStates()
	{
		Dictionary<string, State> known = new Dictionary<string, State>();
		Func<List<int>, State> intern = kernel =>
		{
			kernel.Sort();
			string key = string.Join(",", kernel);
			State s;
			if (known.TryGetValue(key, out s))
				return s;
			s = new State { Index = States.Count, Kernel = kernel };
			foreach (int item in Closure0(kernel))
				s.Items[item] = new HashSet<int>();
			known[key] = s;
			States.Add(s);
			return s;
		};
		State start = intern(new List<int> { (RuleCount - 1) * 64 });
		start.Items[(RuleCount - 1) * 64].Add(g.Eof.Index);
		for (int i = 0; i < States.Count; i++)
		{
			State s = States[i];
			Dictionary<int, List<int>> moves = new Dictionary<int, List<int>>();
			foreach (int item in s.Items.Keys.OrderBy(x => x))
			{
				int rule = item / 64, dot = item % 64;
				if (dot >= Parts(rule).Count)
					continue;
				int sym = Parts(rule)[dot].Index;
				if (!moves.ContainsKey(sym))
					moves[sym] = new List<int>();
				moves[sym].Add(item + 1);
			}
			foreach (KeyValuePair<int, List<int>> m in moves.OrderBy(x => x.Key))
				s.Next[m.Key] = intern(m.Value).Index;
		}
	}

	// Lookaheads as the least fixpoint: closure inside each state, then along each transition.
	void ComputeLookaheads()
	{
		bool changed = true;
		while (changed)
		{
			changed = false;
			foreach (State s in States)
			{
				bool inner = true;
				while (inner)
				{
					inner = false;
					foreach (KeyValuePair<int, HashSet<int>> entry in s.Items.ToList())
					{
						int rule = entry.Key / 64, dot = entry.Key % 64;
						List<GSymbol> parts = Parts(rule);
						if (dot >= parts.Count || parts[dot].Kind != Kind.NonTerminal)
							continue;
						HashSet<int> la = new HashSet<int>();
						bool restNullable = true;
						for (int k = dot + 1; k < parts.Count; k++)
						{
							la.UnionWith(first[parts[k]]);
							if (!nullable[parts[k]]) { restNullable = false; break; }
						}
						if (restNullable)
							la.UnionWith(entry.Value);
						foreach (Rule r in g.Rules)
							if (r.Head == parts[dot])
								foreach (int t in la)
									inner |= s.Items[r.Index * 64].Add(t);
					}
					changed |= inner;
				}
				foreach (KeyValuePair<int, HashSet<int>> entry in s.Items)
				{
					int rule = entry.Key / 64, dot = entry.Key % 64;
					if (dot >= Parts(rule).Count)
						continue;
					State target = States[s.Next[Parts(rule)[dot].Index]];
					foreach (int t in entry.Value)
						changed |= target.Items[entry.Key + 1].Add(t);
				}
			}
		}
	}

	void BuildActions()
	{
		List<string> conflicts = new List<string>();
		foreach (State s in States)
		{
			Dictionary<int, int[]> actions = new Dictionary<int, int[]>();
			foreach (KeyValuePair<int, int> n in s.Next)
				actions[n.Key] = new int[] { n.Key, g.Symbols[n.Key].Kind == Kind.NonTerminal ? Goto : Shift, n.Value };
			foreach (KeyValuePair<int, HashSet<int>> entry in s.Items)
			{
				int rule = entry.Key / 64, dot = entry.Key % 64;
				if (dot < Parts(rule).Count)
					continue;
				foreach (int t in entry.Value)
				{
					int[] action = rule == RuleCount - 1 ? new int[] { t, Accept, 0 } : new int[] { t, Reduce, rule };
					int[] existing;
					if (actions.TryGetValue(t, out existing))
					{
						conflicts.Add(string.Format("state {0}, on {1}: {2} or {3}", s.Index, g.Symbols[t],
							Describe(existing), Describe(action)));
						continue;
					}
					actions[t] = action;
				}
			}
			s.Actions = actions.Values.OrderBy(a => a[0]).ToList();
		}
		if (conflicts.Count > 0)
			throw new GrammarError("the grammar is not LALR(1):\n  " + string.Join("\n  ", conflicts.Take(30)));
	}

	string Describe(int[] action)
	{
		if (action[1] == Reduce) return "reduce " + rules[action[2]];
		if (action[1] == Accept) return "accept";
		return "shift";
	}
}

// ------------------------------------------------------------------ output

static class CgtWriter
{
	public static byte[] Write(Grammar g, Dfa dfa, Lalr lalr)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		RawString(w, "GOLD Parser Tables/v1.0");

		Record(w, 'P', Str(Param(g, "Name")), Str(Param(g, "Version")), Str(Param(g, "Author")), Str(Param(g, "About")),
			Bool(g.CaseSensitive), Int(g.Start.Index));
		Record(w, 'T', Int(g.Symbols.Count), Int(dfa.CharSets.Count), Int(g.Rules.Count), Int(dfa.States.Count), Int(lalr.States.Count));
		for (int i = 0; i < dfa.CharSets.Count; i++)
			Record(w, 'C', Int(i), Str(new string(dfa.CharSets[i].Chars().Select(c => (char)c).ToArray())));
		foreach (GSymbol s in g.Symbols)
			Record(w, 'S', Int(s.Index), Str(s.Name), Int((int)s.Kind));
		foreach (Rule r in g.Rules)
		{
			List<byte[]> entries = new List<byte[]> { Int(r.Index), Int(r.Head.Index), Empty() };
			entries.AddRange(r.Parts.Select(p => Int(p.Index)));
			Record(w, 'R', entries.ToArray());
		}
		Record(w, 'I', Int(0), Int(0));
		foreach (Dfa.DState s in dfa.States)
		{
			List<byte[]> entries = new List<byte[]> { Int(s.Index), Bool(s.Accept != null), Int(s.Accept != null ? s.Accept.Index : 0), Empty() };
			foreach (KeyValuePair<int, int> e in s.Edges)
			{
				entries.Add(Int(e.Key));
				entries.Add(Int(e.Value));
				entries.Add(Empty());
			}
			Record(w, 'D', entries.ToArray());
		}
		foreach (Lalr.State s in lalr.States)
		{
			List<byte[]> entries = new List<byte[]> { Int(s.Index), Empty() };
			foreach (int[] a in s.Actions)
			{
				entries.Add(Int(a[0]));
				entries.Add(Int(a[1]));
				entries.Add(Int(a[2]));
				entries.Add(Empty());
			}
			Record(w, 'L', entries.ToArray());
		}
		w.Flush();
		return ms.ToArray();
	}

	static string Param(Grammar g, string name)
	{
		string v;
		return g.Parameters.TryGetValue(name, out v) ? v : "";
	}

	static void RawString(BinaryWriter w, string s)
	{
		foreach (char c in s)
			w.Write((ushort)c);
		w.Write((ushort)0);
	}

	// A record: 'M', the number of entries, then the entries; the first entry is the record type.
	static void Record(BinaryWriter w, char type, params byte[][] entries)
	{
		w.Write((byte)'M');
		w.Write((ushort)(entries.Length + 1));
		w.Write((byte)'b');
		w.Write((byte)type);
		foreach (byte[] e in entries)
			w.Write(e);
	}

	static byte[] Int(int value)
	{
		if (value < 0 || value > ushort.MaxValue)
			throw new GrammarError("table value out of range: " + value);
		return new byte[] { (byte)'I', (byte)(value & 0xFF), (byte)(value >> 8) };
	}

	static byte[] Bool(bool value) { return new byte[] { (byte)'B', (byte)(value ? 1 : 0) }; }
	static byte[] Empty() { return new byte[] { (byte)'E' }; }

	static byte[] Str(string s)
	{
		List<byte> bytes = new List<byte> { (byte)'S' };
		foreach (char c in s)
		{
			bytes.Add((byte)(c & 0xFF));
			bytes.Add((byte)(c >> 8));
		}
		bytes.Add(0);
		bytes.Add(0);
		return bytes.ToArray();
	}
}

static class SourceWriter
{
	public static void Write(Grammar g, string folder)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("// <auto-generated> by GrammarCompiler from grammar/KPL.grm. Do not edit. </auto-generated>");
		sb.AppendLine("namespace KPL.Compiler.Parsing.Grammar");
		sb.AppendLine("{");
		sb.AppendLine("\t/// <summary>The grammar's symbols, numbered as the parse table is.</summary>");
		sb.AppendLine("\tpublic enum SymbolKey");
		sb.AppendLine("\t{");
		foreach (GSymbol s in g.Symbols)
			sb.AppendFormat("\t\t/// <summary>{0}</summary>\n\t\t{1} = {2},\n", Xml(s.ToString()), s.KeyName, s.Index);
		sb.AppendLine("\t}");
		sb.AppendLine("}");
		Save(Path.Combine(folder, "SymbolKey.g.cs"), sb.ToString());

		sb.Clear();
		sb.AppendLine("// <auto-generated> by GrammarCompiler from grammar/KPL.grm. Do not edit. </auto-generated>");
		sb.AppendLine("namespace KPL.Compiler.Parsing.Grammar");
		sb.AppendLine("{");
		sb.AppendLine("\t/// <summary>The grammar's rules, numbered as the parse table is.</summary>");
		sb.AppendLine("\tpublic enum RuleKey");
		sb.AppendLine("\t{");
		HashSet<string> names = new HashSet<string>();
		foreach (Rule r in g.Rules)
		{
			string name = r.Head.KeyName + "_" + (r.Parts.Count == 0 ? "Empty" : string.Join("_", r.Parts.Select(p => p.KeyName)));
			if (!names.Add(name))
				throw new GrammarError("the rule " + r + " is written twice");
			sb.AppendFormat("\t\t/// <summary>{0}</summary>\n\t\t{1} = {2},\n", Xml(r.ToString()), name, r.Index);
		}
		sb.AppendLine("\t}");
		sb.AppendLine("}");
		Save(Path.Combine(folder, "RuleKey.g.cs"), sb.ToString());

		sb.Clear();
		sb.AppendLine("// <auto-generated> by GrammarCompiler from grammar/KPL.grm. Do not edit. </auto-generated>");
		sb.AppendLine("namespace KPL.Compiler.Parsing.Grammar");
		sb.AppendLine("{");
		sb.AppendLine("\t/// <summary>The keywords of the language: one public field each, named as the keyword.</summary>");
		sb.AppendLine("\tpublic sealed class ReservedWords");
		sb.AppendLine("\t{");
		foreach (GSymbol s in g.Symbols.Where(s => s.IsLiteral && s.Kind == Kind.Terminal && char.IsLetter(s.Name[0])))
			sb.AppendFormat("\t\tpublic const string {0} = \"{1}\";\n", s.KeyName, s.Name);
		sb.AppendLine("\t}");
		sb.AppendLine("}");
		Save(Path.Combine(folder, "ReservedWords.g.cs"), sb.ToString());
	}

	static string Xml(string s) { return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"); }

	static void Save(string path, string text)
	{
		File.WriteAllText(path, text.Replace("\r\n", "\n"));
	}
}
