/// <summary>
/// Preview of a costume: the driver's doll wearing it, under a spinnable root.
/// </summary>
public class CostumePreviewObject : ItemPreviewObject
{
}
