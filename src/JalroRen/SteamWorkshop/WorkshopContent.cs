/// <summary>An item the player is subscribed to on the Steam Workshop: a scenario or a plane skin, in its folder.</summary>
public class WorkshopContent
{
    public WorkshopContent(ulong id, Enums.WorkshopContentType contentType, string folder, bool isOn)
    {
        Id = id;
        ContentType = contentType;
        Folder = folder;
        IsOn = isOn;
    }

    public ulong Id { get; }

    public Enums.WorkshopContentType ContentType { get; }

    public string Folder { get; }

    /// <summary>Whether the item is installed and can be used.</summary>
    public bool IsOn { get; }
}
