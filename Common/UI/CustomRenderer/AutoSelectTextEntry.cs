/*
 * An Entry subclass that adds no behavior of its own; being a distinct type, it can be told apart
 * from a plain Entry.
 */
using Xamarin.Forms;

namespace Common.UI.CustomRenderer
{
    public class AutoSelectTextEntry : Entry
    {
    }
}
