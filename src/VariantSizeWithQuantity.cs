/// <summary>
/// A serializable pair of an int col and a float size.
/// </summary>
[System.Serializable]
public class VariantSizeWithQuantity
{
    public int col;
    public float size;
}
