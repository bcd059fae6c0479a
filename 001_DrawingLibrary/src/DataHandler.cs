/// <summary>
/// Delegate for callbacks that take a KeyEventData value and return nothing.
/// </summary>
internal delegate void DataHandler(KeyEventData e);
