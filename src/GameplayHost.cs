internal sealed class GameplayHost : HitObjectManager
{
	internal GameplayHost(bool autoPlay = true) : base(autoPlay)
	{
		// Rendering is switched on only when a renderer exists; with none, the host still runs
		// without drawing.
		if (Renderer != null)
			Renderer.Setup(true, null);
	}

	internal override HitObjectFactory CreatePlayfield()
	{
		return new ParticleEmitter(this);
	}
}
