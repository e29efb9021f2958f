/// <summary>
/// Preview of a vehicle: the vehicle prefab under a spinnable root.
/// </summary>
public class VehiclePreviewObject : ItemPreviewObject
{
}
