// Stand-in for SyntaxEditor's IntelliPrompt and code snippet types (written from 006's calls):
// 006 only declares fields of them, so they are empty.
namespace ActiproSoftware.SyntaxEditor
{
	public class IntelliPromptMemberList
	{
	}

	public class IntelliPromptQuickInfo
	{
	}

	public class IntelliPromptInfoTip
	{
	}

	public class IntelliPromptCodeSnippets
	{
	}

	public class CodeSnippetFolder
	{
	}
}
