// Stand-in for the game's integer grid position (inventory cells): x, y and value equality.
using System;

[Serializable]
public partial struct Vector2i : IEquatable<Vector2i>
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool Equals(Vector2i other) => x == other.x && y == other.y;

    public override bool Equals(object obj) => obj is Vector2i other && Equals(other);

    public override int GetHashCode() => unchecked(x * 73856093 ^ y * 19349663);

    public override string ToString() => "(" + x + ", " + y + ")";
}
