/*
 * Lays out menu text on screen, either single strings or two strings around a keyboard-key image
 * or a controller glyph, and backs each placed element with a row of stationary fog particles.
 * Each add call appends draw records to allText, allImages or allControllerButtonImages, plus a
 * FogEntity giving the element's centre and width. AdjustParticles discards all particles and
 * rebuilds them from every FogEntity, so several elements can be added with callAdjustParticles
 * false and a single AdjustParticles call made at the end. Draw renders the fog first, then text,
 * glyphs and key images, all shifted by one offset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Rendering;

namespace TheBridge.Particles
{
    class TextFogParticleContainer : ParticleContainer
    {
        /// <summary>
        /// One string to draw, centred on Position through an origin of half its unscaled measured
        /// size.
        /// </summary>
        struct TextLocation
        {
            public string Text;
            public Vector2 Position;
            public float Scale;
            public Vector2 Origin;
            public bool Bold;
        }

        /// <summary>
        /// A horizontal span centred on Position that AdjustParticles fills with fog particles; the
        /// multiplier becomes each particle's scale.
        /// </summary>
        struct FogEntity
        {
            public Vector2 Position;
            public float Width;
            public float AdditionalFogScaleMultiplier;
        }

        /// <summary>
        /// A keyboard key image drawn by PCIntegrator.DrawKey at Position.
        /// </summary>
        struct KeyLocation
        {
            public Vector2 Position;
            public float Scale;
            public Keys Key;
        }

        /// <summary>
        /// One MenuTextAction instance is shared by every fog particle this container creates.
        /// </summary>
        private readonly MenuTextAction action;
        /// <summary>
        /// One entry per placed element, in the order added; AddParticle reads it by index.
        /// </summary>
        private readonly List<FogEntity> allEntities;
        private readonly List<TextLocation> allText;
        /// <summary>
        /// Controller glyph strings, drawn through the controller font rather than as text.
        /// </summary>
        private readonly List<TextLocation> allControllerButtonImages;
        private readonly List<KeyLocation> allImages;
        /// <summary>
        /// When zero, AdjustParticles does nothing and Draw skips fog, leaving only text and
        /// images.
        /// </summary>
        private readonly float fogScale;
        private readonly float particleLayerDepth;
        private readonly Random random;
        private readonly float textLayerDepth;
        private float totalWidth;

        /// <summary>
        /// Default width limit for AddText; AddCenteredMultitext clamps to 1820 instead.
        /// </summary>
        public const float MaxTextWidth = 1690;
        /// <summary>
        /// When set, Draw skips fog particles and text whose offset position lies far above or
        /// below the screen.
        /// </summary>
        public bool ForCreditsScreen;

        public TextFogParticleContainer(float fogScale) : this(fogScale, .9999f)
        {

        }
        /// <summary>
        /// Through the shorter constructors, text depth defaults to .9999 and fog depth to .99.
        /// </summary>
        public TextFogParticleContainer(float fogScale, float textLayerDepth) : this(fogScale, textLayerDepth, .99f)
        {

        }

        public TextFogParticleContainer(float fogScale, float textLayerDepth, float particleLayerDepth)
            : base(0, false)
        {
            this.maxParticles = int.MaxValue / 2;
            this.particleLayerDepth = particleLayerDepth;
            this.allEntities = new List<FogEntity>();
            this.allText = new List<TextLocation>();
            this.allControllerButtonImages = new List<TextLocation>();
            this.allImages = new List<KeyLocation>();
            this.action = new MenuTextAction();
            this.random = new Random();
            this.fogScale = fogScale;
            this.textLayerDepth = textLayerDepth;
            ForCreditsScreen = false;
            ClearText();
        }

        /// <summary>
        /// Resets only the layout lists and totalWidth; existing fog particles stay until the next
        /// AdjustParticles call.
        /// </summary>
        public void ClearText()
        {
            this.allEntities.Clear();
            this.allText.Clear();
            this.allControllerButtonImages.Clear();
            this.allImages.Clear();
            this.totalWidth = 0;
        }

        /// <summary>
        /// The AddText overloads fill defaults in turn: centred, bold, fog multiplier 1, immediate
        /// fog rebuild, and MaxTextWidth as the limit.
        /// </summary>
        public void AddText(string text, Vector2 position, float scale)
        {
            AddText(text, position, scale, true);
        }

        public void AddText(string text, Vector2 position, float scale, bool centered)
        {
            AddText(text, position, scale, centered, true);
        }

        public void AddText(string text, Vector2 position, float scale, bool centered, bool bold)
        {
            AddText(text, position, scale, centered, bold, 1);
        }

        public void AddText(string text, Vector2 position, float scale, bool centered, bool bold, float additionalFogScaleMultiplier)
        {
            AddText(text, position, scale, centered, bold, additionalFogScaleMultiplier, true);
        }

        public void AddText(string text, Vector2 position, float scale, bool centered, bool bold, float additionalFogScaleMultiplier, bool callAdjustParticles)
        {
            AddText(text, position, scale, centered, bold, additionalFogScaleMultiplier, callAdjustParticles, MaxTextWidth);
        }

        /// <summary>
        /// Width is the bold-font measure times scale times 4, whatever bold is. Past maxWidth the
        /// scale shrinks in proportion: a 500-unit measure at scale 1 gives 2000, over 1690, so
        /// scale becomes 0.845 and the width 1690.
        /// </summary>
        public void AddText(string text, Vector2 position, float scale, bool centered, bool bold, float additionalFogScaleMultiplier, bool callAdjustParticles, float maxWidth)
        {
            Vector2 textSize = Drawer.fontBold.MeasureString(text);
            float finalTotalWidth = textSize.X * scale * 4;
            if (finalTotalWidth > maxWidth)
            {
                scale *= maxWidth / finalTotalWidth;
                finalTotalWidth = maxWidth;
            }

            // Accumulates the clamped widths of every call until ClearText resets it.
            this.totalWidth += finalTotalWidth;

            // Uncentred text takes position as its left edge, so the centre moves right by half
            // the width; text and fog share this centre.
            Vector2 textLocation = centered ? position : position + new Vector2(finalTotalWidth * 0.5f, 0);
            this.allText.Add(new TextLocation
            {
                Text = text,
                Position = textLocation,
                Scale = scale,
                Origin = textSize * 0.5f,
                Bold = bold
            });
            this.allEntities.Add(new FogEntity
                {
                    Position = textLocation,
                    Width = finalTotalWidth,
                    AdditionalFogScaleMultiplier = additionalFogScaleMultiplier
                });
            if (callAdjustParticles)
            {
                AdjustParticles();
            }
        }

        /// <summary>
        /// These overloads default the fog multiplier to 1, rebuild fog immediately and keep left
        /// and right in order.
        /// </summary>
        public void AddCenteredMultitext(string leftText, string rightText, float textScale, bool bold, Vector2 centerPosition, Keys keyToDraw, float middleImageScale, float imageBuffer)
        {
            AddCenteredMultitext(leftText, rightText, textScale, bold, centerPosition, keyToDraw, middleImageScale, imageBuffer, 1);
        }

        public void AddCenteredMultitext(string leftText, string rightText, float textScale, bool bold, Vector2 centerPosition, Keys keyToDraw, float middleImageScale, float imageBuffer, float additionaFogMultiplier)
        {
            AddCenteredMultitext(leftText, rightText, textScale, bold, centerPosition, keyToDraw, middleImageScale, imageBuffer, additionaFogMultiplier, true);
        }

        public void AddCenteredMultitext(string leftText, string rightText, float textScale, bool bold, Vector2 centerPosition, Keys keyToDraw, float middleImageScale, float imageBuffer, float additionaFogMultiplier, bool callAdjustParticles)
        {
            AddCenteredMultitext(leftText, rightText, textScale, bold, centerPosition, keyToDraw, middleImageScale, imageBuffer, additionaFogMultiplier, callAdjustParticles, false);
        }

        /// <summary>
        /// Lays out left text, buffer, key image, buffer, right text as one row centred on
        /// centerPosition. A side whose measured width is zero gets no text, no fog and no buffer
        /// beside the image.
        /// </summary>
        public void AddCenteredMultitext(string leftText, string rightText, 
            float textScale, bool bold, 
            Vector2 centerPosition, 
            Keys keyToDraw, float middleImageScale, float imageBuffer, 
            float additionaFogMultiplier, bool callAdjustParticles, 
            bool swapLeftAndRight)
        {
            // Both sides are measured with the bold font, whatever bold is, and times 4 as in
            // AddText.
            Vector2 leftSize = TheBridge.Rendering.Drawer.fontBold.MeasureString(leftText);
            float leftWidth = leftSize.X * textScale * 4;
            Vector2 rightSize = TheBridge.Rendering.Drawer.fontBold.MeasureString(rightText);
            float rightWidth = rightSize.X * textScale * 4;

            // Swapping after measuring keeps each string paired with its own size and width.
            if (swapLeftAndRight)
            {
                Vector2 tempSize = leftSize;
                leftSize = rightSize;
                rightSize = tempSize;
                float tempWidth = leftWidth;
                leftWidth = rightWidth;
                rightWidth = tempWidth;
                string tempStr = leftText;
                leftText = rightText;
                rightText = tempStr;
            }

            // The image width is twice the texture origin's X, scaled by middleImageScale.
            ImageType imageType = PCIntegrator.GetBaseImageType(keyToDraw);
            TextureStatic.Get(imageType);
            float middleImageWidth = TextureStatic.GetOrigin(imageType).X * 2 * middleImageScale;

            // Buffers count only beside a non-empty side. Past 1820 everything, textScale and the
            // buffer included, shrinks by one factor: 800 + 900 + 20 + 20 + 200 = 1940 gives about
            // 0.938.
            float finalTotalWidth = leftWidth + rightWidth + (leftWidth > 0 ? imageBuffer : 0) + (rightWidth > 0 ? imageBuffer : 0) + middleImageWidth;
            if (finalTotalWidth > 1820f)
            {
                float scale = 1820f / finalTotalWidth;
                textScale *= scale;
                middleImageScale *= scale;
                middleImageWidth *= scale;
                leftWidth *= scale;
                rightWidth *= scale;
                imageBuffer *= scale;
                finalTotalWidth = 1820f;
            }

            this.totalWidth += finalTotalWidth;

            if (leftWidth > 0)
            {
                // The row's left edge is at -finalTotalWidth/2, so the left text's centre sits
                // half its width in from there.
                Vector2 leftTextLocation = centerPosition + new Vector2(-finalTotalWidth / 2 + leftWidth / 2, 0);
                this.allText.Add(new TextLocation
                {
                    Text = leftText,
                    Position = leftTextLocation,
                    Scale = textScale,
                    Origin = leftSize * 0.5f,
                    Bold = bold
                });
                this.allEntities.Add(new FogEntity
                {
                    Position = leftTextLocation,
                    Width = leftWidth,
                    AdditionalFogScaleMultiplier = additionaFogMultiplier
                });
            }
            if (middleImageWidth > 0)
            {
                // Counted back from the right edge past the right text and its buffer, this centre
                // also lands one buffer after the left text: with left 300, buffers 50, image 100
                // and right 500 (total 1000) it is at -100, spanning -150 to -50. The image is
                // lifted by 8 units per unit of scale.
                Vector2 imageLocation = centerPosition + new Vector2(finalTotalWidth / 2 - rightWidth - (rightWidth > 0 ? imageBuffer : 0) - middleImageWidth / 2, 0) + new Vector2(0, -8 * middleImageScale);
                this.allImages.Add(new KeyLocation()
                {
                    Key = keyToDraw,
                    Position = imageLocation,
                    Scale = middleImageScale
                });
                // This fog span includes the buffers, so the fog runs without gaps between the
                // texts and the image.
                this.allEntities.Add(new FogEntity()
                {
                    Position = imageLocation,
                    Width = middleImageWidth + (leftWidth > 0 ? imageBuffer : 0) + (rightWidth > 0 ? imageBuffer : 0),
                    AdditionalFogScaleMultiplier = additionaFogMultiplier,
                });
            }
            if (rightWidth > 0)
            {
                // The right text's centre sits half its width in from the right edge at
                // +finalTotalWidth/2; in the example above, at 250.
                Vector2 rightTextLocation = centerPosition + new Vector2(finalTotalWidth / 2 - rightWidth / 2, 0);
                this.allText.Add(new TextLocation
                {
                    Text = rightText,
                    Position = rightTextLocation,
                    Scale = textScale,
                    Origin = rightSize * 0.5f,
                    Bold = bold
                });
                this.allEntities.Add(new FogEntity
                {
                    Position = rightTextLocation,
                    Width = rightWidth,
                    AdditionalFogScaleMultiplier = additionaFogMultiplier
                });
            }

            if (callAdjustParticles)
            {
                AdjustParticles();
            }
        }

        /// <summary>
        /// These overloads fill the same defaults as the key-image variant.
        /// </summary>
        public void AddCenteredMultitext(string leftText, string rightText, float textScale, bool bold, Vector2 centerPosition, string controllerButtonString, float middleButtonScale, float buttonBuffer)
        {
            AddCenteredMultitext(leftText, rightText, textScale, bold, centerPosition, controllerButtonString, middleButtonScale, buttonBuffer, 1);
        }

        public void AddCenteredMultitext(string leftText, string rightText, float textScale, bool bold, Vector2 centerPosition, string controllerButtonString, float middleButtonScale, float buttonBuffer, float additionaFogMultiplier)
        {
            AddCenteredMultitext(leftText, rightText, textScale, bold, centerPosition, controllerButtonString, middleButtonScale, buttonBuffer, additionaFogMultiplier, true);
        }

        public void AddCenteredMultitext(string leftText, string rightText, float textScale, bool bold, Vector2 centerPosition, string controllerButtonString, float middleButtonScale, float buttonBuffer, float additionaFogMultiplier, bool callAdjustParticles)
        {
            AddCenteredMultitext(leftText, rightText, textScale, bold, centerPosition, controllerButtonString, middleButtonScale, buttonBuffer, additionaFogMultiplier, callAdjustParticles, false);
        }

        public void AddCenteredMultitext(string leftText, string rightText, float textScale, bool bold, Vector2 centerPosition, string controllerButtonString, float middleButtonScale, float buttonBuffer, float additionaFogMultiplier, bool callAdjustParticles, bool swapLeftAndRight)
        {
            Vector2 leftSize = TheBridge.Rendering.Drawer.fontBold.MeasureString(leftText);
            float leftWidth = leftSize.X * textScale * 4;
            Vector2 rightSize = TheBridge.Rendering.Drawer.fontBold.MeasureString(rightText);
            float rightWidth = rightSize.X * textScale * 4;

            if (swapLeftAndRight)
            {
                Vector2 tempSize = leftSize;
                leftSize = rightSize;
                rightSize = tempSize;
                float tempWidth = leftWidth;
                leftWidth = rightWidth;
                rightWidth = tempWidth;
                string tempStr = leftText;
                leftText = rightText;
                rightText = tempStr;
            }

            // The glyph's width is its controller-font measure times middleButtonScale, without
            // the factor of 4 used for text; clamping, placement and fog follow the key-image
            // variant, including the lift of 8 units per unit of scale.
            Vector2 buttonSize = TheBridge.Rendering.Drawer.controllerFont.MeasureString(controllerButtonString);
            float middleButtonWidth = buttonSize.X * middleButtonScale;

            float finalTotalWidth = leftWidth + rightWidth + (leftWidth > 0 ? buttonBuffer : 0) + (rightWidth > 0 ? buttonBuffer : 0) + middleButtonWidth;
            if (finalTotalWidth > 1820f)
            {
                float scale = 1820f / finalTotalWidth;
                textScale *= scale;
                middleButtonScale *= scale;
                middleButtonWidth *= scale;
                leftWidth *= scale;
                rightWidth *= scale;
                buttonBuffer *= scale;
                finalTotalWidth = 1820f;
            }

            this.totalWidth += finalTotalWidth;

            if (leftWidth > 0)
            {
                Vector2 leftTextLocation = centerPosition + new Vector2(-finalTotalWidth / 2 + leftWidth / 2, 0);
                this.allText.Add(new TextLocation
                {
                    Text = leftText,
                    Position = leftTextLocation,
                    Scale = textScale,
                    Origin = leftSize * 0.5f,
                    Bold = bold
                });
                this.allEntities.Add(new FogEntity
                {
                    Position = leftTextLocation,
                    Width = leftWidth,
                    AdditionalFogScaleMultiplier = additionaFogMultiplier
                });
            }
            if (middleButtonWidth > 0)
            {
                Vector2 buttonLocation = centerPosition + new Vector2(finalTotalWidth / 2 - rightWidth - (rightWidth > 0 ? buttonBuffer : 0) - middleButtonWidth / 2, 0) + new Vector2(0, -8 * middleButtonScale);
                // Draw does not read Bold for these entries.
                this.allControllerButtonImages.Add(new TextLocation
                {
                    Text = controllerButtonString,
                    Position = buttonLocation,
                    Scale = middleButtonScale,
                    Origin = buttonSize * 0.5f,
                    Bold = true
                });
                this.allEntities.Add(new FogEntity
                {
                    Position = buttonLocation,
                    Width = middleButtonWidth + (leftWidth > 0 ? buttonBuffer : 0) + (rightWidth > 0 ? buttonBuffer : 0),
                    AdditionalFogScaleMultiplier = additionaFogMultiplier,
                });
            }
            if (rightWidth > 0)
            {
                Vector2 rightTextLocation = centerPosition + new Vector2(finalTotalWidth / 2 - rightWidth / 2, 0);
                this.allText.Add(new TextLocation
                {
                    Text = rightText,
                    Position = rightTextLocation,
                    Scale = textScale,
                    Origin = rightSize * 0.5f,
                    Bold = bold
                });
                this.allEntities.Add(new FogEntity
                {
                    Position = rightTextLocation,
                    Width = rightWidth,
                    AdditionalFogScaleMultiplier = additionaFogMultiplier
                });
            }

            if (callAdjustParticles)
            {
                AdjustParticles();
            }
        }

        /// <summary>
        /// widthOffset is measured from the entity's left edge. In a Romance language the particle
        /// is raised by three times its fog multiplier. It starts at rest, and its scale is the
        /// entity's fog multiplier.
        /// </summary>
        private void AddParticle(float widthOffset, int index)
        {
            Vector2 location = new Vector2(allEntities[index].Position.X + widthOffset - allEntities[index].Width / 2,
                                           allEntities[index].Position.Y - (StringManager.CurrentLanguageIsRomance() ? allEntities[index].AdditionalFogScaleMultiplier * 3 : 0));
            Add(location.X, location.Y, 0, 0, Color.White, allEntities[index].AdditionalFogScaleMultiplier, 0, 0, 100000000, action);
        }

        public void AdjustParticles()
        {
            AdjustParticles(1);
        }

        /// <summary>
        /// Each entity gets (int)(0.015 * Width * densityMultiplier) particles at the centres of
        /// that many equal slots: width 400 gives 6, about 66.7 apart, the first 33.3 from the left
        /// edge. At density 1 widths under about 67 give none, and the inner loop then never runs
        /// its division.
        /// </summary>
        public void AdjustParticles(float densityMultiplier)
        {
            // Leaves the current particles untouched when fog is disabled.
            if (fogScale == 0)
            {
                return;
            }

            // Rebuilt from scratch, so each call reflects every entity added since the last
            // ClearText.
            this.Particles.Clear();

            for (int k = 0; k < allEntities.Count; k++)
            {
                var count = (int)(.015f * allEntities[k].Width * densityMultiplier);
                for (int i = 1; i <= count; i++)
                {
                    AddParticle((i - .5f) * allEntities[k].Width / count, k);
                }
            }
            
            // Replaces the White passed to Add by multiplying all four channels, alpha included,
            // by 0.75.
            for (int i = 0; i < this.Particles.Count; i++)
            {
                this.Particles[i].color = Color.White * .75f;
            }
        }

        /// <summary>
        /// Empty, so this container never moves or ages its fog particles; the base Update is not
        /// called.
        /// </summary>
        public override void Update()
        {
        }

        /// <summary>
        /// The short overload draws with no offset, unit multipliers, no forced bold, no flip and
        /// white text.
        /// </summary>
        public void Draw(float transparency)
        {
            Draw(transparency, Vector2.Zero, 1, 1, false, SpriteEffects.None, Color.White);
        }

        public void Draw(float transparency, Vector2 offset, float fogScaleMultiplier, float textScaleMultiplier, bool forceAllBold, SpriteEffects spriteEffects, Color color)
        {
            Draw(transparency, offset, fogScaleMultiplier, textScaleMultiplier, forceAllBold, spriteEffects, color, 0);
        }

        public void Draw(float transparency, Vector2 offset, float fogScaleMultiplier, float textScaleMultiplier, bool forceAllBold, SpriteEffects spriteEffects, Color color, float textLayerDepthOffset)
        {
            // Fog size is fogScale times the particle's own scale times fogScaleMultiplier; its
            // depth is always particleLayerDepth.
            if (fogScale > 0)
            {
                for (int k = 0; k < this.Particles.Count; k++)
                {
                    Particle p = this.Particles[k];
                    Vector2 finalPosition = p.Position + offset;

                    // In credits mode fog whose offset Y is at or beyond -200 or 1280 is skipped;
                    // the text test below uses strict bounds.
                    if (p.Disposed || ForCreditsScreen && (finalPosition.Y <= -200 || finalPosition.Y >= 1280)) continue;

                    Drawer.Draw(TextureStatic.Get(ImageType.MenuParticle),
                                finalPosition,
                                TextureStatic.GetClipRectangle(ImageType.MenuParticle),
                                p.color * transparency,
                                p.Rotation, TextureStatic.GetOrigin(ImageType.MenuParticle), fogScale * p.Scale * fogScaleMultiplier,
                                spriteEffects,
                                particleLayerDepth);
                }
            }

            // Text is culled on its offset position, and its scale is multiplied by
            // textScaleMultiplier.
            for (int k = 0; k < allText.Count; k++)
            {
                TextLocation loc = allText[k];
                Vector2 finalLocation = loc.Position + offset;
                if (ForCreditsScreen && (finalLocation.Y < -200 || finalLocation.Y > 1280)) continue;

                // Bold entries draw once in the bold font. Others draw the regular font in the
                // given colour plus a gray bold copy at a depth 0.000001 lower; on a small screen
                // only the bold copy is drawn, in light gray.
                if (loc.Bold || forceAllBold)
                {
                    Drawer.DrawStringBold(loc.Text, finalLocation, color * transparency, 0, loc.Origin, loc.Scale * textScaleMultiplier * Vector2.One, spriteEffects, textLayerDepth + textLayerDepthOffset);
                }
                else
                {
                    if (!Drawer.IsScreenSmall)
                    {
                        Drawer.DrawString(loc.Text, finalLocation, color * transparency, 0, loc.Origin, loc.Scale * textScaleMultiplier * Vector2.One, spriteEffects, textLayerDepth + textLayerDepthOffset);
                    }
                    Drawer.DrawStringBold(loc.Text, finalLocation, (Drawer.IsScreenSmall ? Color.LightGray : Color.Gray) * transparency, 0, loc.Origin, loc.Scale * textScaleMultiplier * Vector2.One, spriteEffects, textLayerDepth + textLayerDepthOffset - .000001f);
                }
            }

            // Controller glyphs and key images are not culled in credits mode, and their scale
            // also takes textScaleMultiplier.
            for (int k = 0; k < allControllerButtonImages.Count; k++)
            {
                TextLocation loc = allControllerButtonImages[k];
                Drawer.DrawControllerSymbol(loc.Text, loc.Position + offset, color * transparency, 0, loc.Origin, loc.Scale * textScaleMultiplier * Vector2.One, spriteEffects, textLayerDepth + textLayerDepthOffset);
            }

            for (int k = 0; k < allImages.Count; k++)
            {
                KeyLocation loc = allImages[k];
                PCIntegrator.DrawKey(loc.Position + offset, transparency, 0, loc.Scale * textScaleMultiplier, spriteEffects, textLayerDepth + textLayerDepthOffset, loc.Key);
            }
        }
    }
}
