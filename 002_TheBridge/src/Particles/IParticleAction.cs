namespace TheBridge.Particles
{
    /// <summary>
    /// How a kind of particle changes each frame and how it is drawn.
    /// </summary>
    internal interface IParticleAction
    {
        void Update(Particle particle);
        void Draw(Particle particle);
    }
}
