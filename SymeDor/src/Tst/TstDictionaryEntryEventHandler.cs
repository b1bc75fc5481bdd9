/*
 * Declares the handler signature for events that carry a TstDictionaryEntryEventArgs.
 */
namespace Tst
{
	public delegate void TstDictionaryEntryEventHandler(object sender, TstDictionaryEntryEventArgs e);
}
