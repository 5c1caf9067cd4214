using Godot;

public class Data : Node
{
    private static File file = new File();

    public override void _EnterTree()
    {
        base._EnterTree();

        var dir = new Directory();
        if (!dir.DirExists("user://"))
        {
            dir.MakeDir("user://");
        }
    }

    protected static string ReadJson(string path)
    {
        // A missing file is created empty first, so a first run reads back an empty string.
        if (!file.FileExists(path))
        {
            file.Open(path, File.ModeFlags.Write);
            file.Close();
        }
        file.Open(path, File.ModeFlags.Read);
        var text = file.GetAsText(true);
        file.Close();
        return text;
    }

    protected static void Save(string path, object content)
    {
        file.Open(path, File.ModeFlags.Write);
        file.StoreLine(JSON.Print(content));
        file.Close();
    }
}
