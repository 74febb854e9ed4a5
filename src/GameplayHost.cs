internal sealed class GameplayHost : HitObjectManager
{
	internal GameplayHost(bool autoPlay = true) : base(autoPlay)
	{
		// Rendering is switched on only when a renderer exists; with none, the host still runs
		// without drawing.
		if (Renderer != null)
			Renderer.Setup(true, null);
	}

	/// <summary>
	/// The catcher radius the difficulty calculation measures movement against.
	/// </summary>
	internal float CatcherRadius;

	internal void SetCircleSizeCalc(float radius) => CatcherRadius = radius;

	internal override HitObjectFactory CreatePlayfield()
	{
		return new ParticleEmitter(this);
	}
}
