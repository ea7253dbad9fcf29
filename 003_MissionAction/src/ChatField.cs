/*
 * Derives from Unity's InputField and adds no members of its own.
 */
using UnityEngine.UI;

public class ChatField : InputField
{
}
