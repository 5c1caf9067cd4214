/*
 * Sets the label text to the string form of any object passed to Message.
 */
using Godot;

public class TextReceiver : Label {
    public void Message(object s) {
        Text = s.ToString();
    }
}
