/*
 * Lists four command kinds: set, toggle, remove and try-remove.
 */
using Beebyte.Obfuscator;

public enum CommandNodeType
{
	Set,
	Toggle,
	Remove,
    TryRemove
}
