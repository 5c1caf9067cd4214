/*
 * Panel that writes a title and content into its labels, then opens through the inherited
 * parameterless Appear. It starts hidden.
 */
using Godot;

public class MessagePanel : ShowableUI
{
    private Label textTitle;
    private Label textContent;


    public override void _Ready()
    {
        base._Ready();
        Visible = false;
        textTitle = GetNode<Label>("VBox/Title/Label");
        textContent = GetNode<Label>("VBox/Scroll/Content");
    }


    public void Appear(string title, string content)
    {
        textTitle.Text = title;
        textContent.Text = content;
        // Calls the inherited parameterless Appear, not this overload.
        Appear();
    }
}
