/*
 * Screen that shows a fog-particle prompt built around the PressAndHold phrase. It fades in while
 * alive and, after BeginFadeOut, fades out and disposes itself. The prompt is rebuilt when the
 * gamepad connection or the language changes: a fixed glyph string is used with a gamepad, and the
 * custom backtrack binding otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Particles;

namespace TheBridge.Screens
{
  class TheVortexHintScreen : GameScreen
  {
    #region Constants

    const float FogScale = 0.54545456f;

    const float Scale = 0.36f;

    #endregion

    #region Fields

    readonly TextFogParticleContainer particles;

    bool killRightAway;

    bool previouslyHadControllerConnected;

    int previousLanguageIndex;

    float transparency;

    #endregion

    #region Constructor

    /// <summary>
    /// Generates a new GameScreen instance.
    /// </summary>
    public TheVortexHintScreen()
      : base(false)
    {
      FadingOut = true;

      transparency = 0;

      killRightAway = false;

      particles = new TextFogParticleContainer(FogScale);
      AddText();
      previouslyHadControllerConnected = PCIntegrator.IsGamePadConnected();
      previousLanguageIndex = StringManager.CurrentLanguageIndex;
    }

    void AddText()
    {
      particles.ClearText();
      // For language indexes 7, 12, 14 and 16 the phrase goes after the control rather than
      // before; exactly one of the two strings is empty.
      string leftString = StringManager.CurrentLanguageIndex == 7 || StringManager.CurrentLanguageIndex == 12 || StringManager.CurrentLanguageIndex == 14 || StringManager.CurrentLanguageIndex == 16 ? string.Empty : StringManager.GetString(Phrase.PressAndHold) + " ";
      string rightString = StringManager.CurrentLanguageIndex == 7 || StringManager.CurrentLanguageIndex == 12 || StringManager.CurrentLanguageIndex == 14 || StringManager.CurrentLanguageIndex == 16 ? " " + StringManager.GetString(Phrase.PressAndHold) : string.Empty;
      if (PCIntegrator.IsGamePadConnected())
      {
        particles.AddCenteredMultitext(leftString, rightString, Scale, true, new Vector2(960, 940), ")", 1.33308f, -5);
      }
      else
      {
        particles.AddCenteredMultitext(leftString, rightString, Scale, true, new Vector2(960, 940), Input.Controller.CustomBacktrack, 0.73332f, -40);
      }
    }

    #endregion

    #region Public Methods

    public override void BeginFadeOut()
    {
      // The screen is not removed here; the flag makes Update fade it out first.
      killRightAway = true;
    }

    public override void Update()
    {
      base.Update();

      if (!killRightAway)
      {
        // Growth speeds up: from 0 it goes 0.00105, 0.00215 and so on, multiplying by about 1.05
        // each frame until clamped at 1.
        transparency = Math.Min(1, (transparency + 0.001f) * 1.05f);
      }
      else
      {
        // The reverse curve; Math.Max pins it at exactly 0, so the equality test below ends the
        // fade.
        transparency = Math.Max(0, transparency / 1.05f - 0.001f);

        if (transparency == 0)
        {
          Disposed = true;

          return;
        }
      }

      // Comparing against the stored values means AddText runs only on a change, not every frame.
      if (PCIntegrator.IsGamePadConnected() != previouslyHadControllerConnected ||
        previousLanguageIndex != StringManager.CurrentLanguageIndex)
      {
        AddText();
        previousLanguageIndex = StringManager.CurrentLanguageIndex;
        previouslyHadControllerConnected = PCIntegrator.IsGamePadConnected();
      }
    }

    public override void Draw()
    {
      base.Draw();

      // The prompt dims further as the pause screen's cover-up becomes opaque.
      float trans = transparency * (1 - GameWorld.screens.PauseScreenCoverupTransparency);

      particles.Draw(trans);
    }

    #endregion
  }
}
