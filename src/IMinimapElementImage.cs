/// <summary>
/// An image the minimap can show for a named element (shop, stairs, ...).
/// </summary>
public interface IMinimapElementImage
{
    string ElementName { get; }
}
