/*
 * Shows a phrase as fog-particle text over the hub bridge. The text shifts with the player's
 * horizontal position for a parallax effect, and it fades in and out as the player nears or leaves
 * a horizontal span. The constructor moves the text into the finale's global space and builds the
 * particles. Update rebuilds the particles after a language change and recomputes the parallax
 * shift and the fade. Draw renders only while the fade is above zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.GameElements;
using TheBridge.LevelObjects;
using TheBridge.Particles;
using TheBridge.Rendering;

namespace TheBridge.Levels.Hub;

internal class BridgeTextOverlay : LevelObject
{
	private const float TextScale = 0.16941176f;
	private const float FogScale = 0.25668448f;

	private const float Parallax = 0.55f;
	private const float FadeOutBuffer = 210f;

	private readonly float leftEdge;
	private readonly TextFogParticleContainer particles;
	private readonly float rightEdge;
	private Vector2 offset;

	private float transparency;
	private int previousLanguage;
	private Phrase phrase;
	private Vector2 position;

	public BridgeTextOverlay(Level level, Vector2 textPosition, Phrase phrase, float leftEdge, float rightEdge)
		: base(level, 0.99f)
	{
		// This shift moves Drawer-centred coordinates into the finale's global space; the local
		// shadows the offset field, which starts at zero.
		Vector2 offset = Finale.GlobalOffset - Drawer.Center;
		// Pulls the given point toward Drawer.Center by dividing its distance from the centre by
		// 1.7, then shifts it into global space.
		textPosition = (textPosition - TheBridge.Rendering.Drawer.Center) / 1.7f + TheBridge.Rendering.Drawer.Center;
		textPosition += offset;

		this.offset = Vector2.Zero;
		this.phrase = phrase;
		previousLanguage = StringManager.CurrentLanguageIndex;
		position = textPosition;
		particles = new TextFogParticleContainer(FogScale);

		// Phrase, position and the container must be set first, because the text is laid out from
		// them.
		CreateParticles();

		// The edges get the same shift so they compare directly with the player's global X in
		// Update.
		this.leftEdge = leftEdge + offset.X;
		this.rightEdge = rightEdge + offset.X;
	}

	private void CreateParticles()
	{
		particles.ClearText();
		particles.AddText(StringManager.GetString(phrase), position, TextScale);
	}

	public override void Update()
	{
		base.Update();

		// Lays out the fog text again, once, after a language switch.
		if (previousLanguage != StringManager.CurrentLanguageIndex)
		{
			previousLanguage = StringManager.CurrentLanguageIndex;
			CreateParticles();
		}

		float playerX = GameWorld.player.body.Position.X - Finale.GlobalOffset.X;
		// The text shifts by 0.55 of the player's distance from the global origin X; a player 200
		// units right of it moves the text 110.
		offset.X = playerX * Parallax;

		float playerGlobalX = GameWorld.player.body.Position.X;
		// More than 210 units outside either edge hides the text. Inside that, each side ramps
		// linearly over 210 units: leftEdge 1000 and a player at 895 give (895 - 1000 + 210) / 210
		// = 0.5. Between the edges both ramps clamp to 1.
		if (playerGlobalX < leftEdge - FadeOutBuffer || playerGlobalX > rightEdge + FadeOutBuffer)
		{
			transparency = 0f;
		}
		else
		{
			float leftFade = MathHelper.Clamp((playerGlobalX - leftEdge + FadeOutBuffer) / FadeOutBuffer, 0f, 1f);
			float rightFade = MathHelper.Clamp((rightEdge + FadeOutBuffer - playerGlobalX) / FadeOutBuffer, 0f, 1f);
			transparency = Math.Min(leftFade, rightFade);
		}
	}

	public override void Draw()
	{
		base.Draw();

		if (transparency > 0f)
		{
			// The text fades further as the pause screen covers up, and flips when the screen is
			// mirrored.
			particles.Draw(transparency * (1f - GameWorld.screens.PauseScreenCoverupTransparency), offset, 1f, 1f, false, 
				Drawer.MirrorScreen ? SpriteEffects.FlipHorizontally : SpriteEffects.None, Microsoft.Xna.Framework.Color.White);
		}
	}
}
