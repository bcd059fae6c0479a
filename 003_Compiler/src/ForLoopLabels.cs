/*
 * Groups the three IL branch targets used to emit a for loop: its start, end and increment points.
 */
using System.Reflection.Emit;

internal struct ForLoopLabels {
	public Label StartLabel;
	public Label EndLabel;
	public Label IncrementLabel;

	public ForLoopLabels(Label Start,Label End,Label Increment) {
		StartLabel=Start;
		EndLabel=End;
		IncrementLabel=Increment;
	}
}
