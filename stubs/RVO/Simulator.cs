// Stand-in for the RVO2 crowd simulator's Simulator (namespace RVO): it keeps its settings and
// counts its time; no agents are added by the game, so a step moves nothing.
namespace RVO
{
    public class Simulator
    {
        public static Simulator Instance;

        public int numWorkers;
        public float timeStep = 0.25f;
        public float globalTime;

        public static void Create()
        {
            Instance = new Simulator();
        }

        public void Clear()
        {
            globalTime = 0f;
        }

        public void SetNumWorkers(int numWorkers)
        {
            this.numWorkers = numWorkers;
        }

        public void setTimeStep(float timeStep)
        {
            this.timeStep = timeStep;
        }

        public void setAgentDefaults(float neighborDist, int maxNeighbors, float timeHorizon, float timeHorizonObst, float radius, float maxSpeed, Vector2 velocity)
        {
        }

        /// <summary>Advances the simulation by one time step and returns its time.</summary>
        public float doStep()
        {
            globalTime += timeStep;
            return globalTime;
        }
    }
}
