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

	/// <summary>
	/// A juice stream is played as the fruit it drops along its path, a banana shower as its bananas.
	/// </summary>
	internal override void AddHitObject(HitObject2 h)
	{
		if (h is CompositeSlider stream)
			HitObjects.AddRange(stream.NestedObjects);
		else if (h is SliderTickHitObject shower)
			shower.ticks.ForEach(banana => { banana.Target = shower; HitObjects.Add(banana); });
		else
			base.AddHitObject(h);
	}

	internal override HitObjectFactory CreatePlayfield()
	{
		return new ParticleEmitter(this);
	}
}
