// A song of the song list.
public class Item
{
    public string path;
    public float bmp;
    public float startTime;
    public SONGTYPE type;
    public bool isLevelMode;
}
