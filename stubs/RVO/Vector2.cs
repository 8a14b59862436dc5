// Stand-in for the RVO2 crowd simulator's Vector2 (namespace RVO): a plain pair of floats.
namespace RVO
{
    public struct Vector2
    {
        readonly float x_, y_;

        public Vector2(float x, float y)
        {
            x_ = x;
            y_ = y;
        }

        public float x() { return x_; }

        public float y() { return y_; }
    }
}
