/*
 * A static texture registry that maps every ImageType to a content asset path and keeps loaded
 * textures, sprite-sheet frame data, draw origins and frame counts in parallel arrays indexed by
 * enum value. Load must run first: it resets every origin to a sentinel and every frame count to
 * 1, then assigns hand-tuned origins and calls two further loaders. Textures arrive either eagerly
 * through AddImage with a caller-supplied ContentManager, or lazily. In the lazy path, Get falls
 * back to AddLevelImage and the frame overload of Get loads non-shared sprite sheets, both through
 * GameWorld.LevelContent under a lock and both skipped while the hub world is present. After a
 * texture is stored, AddOrigin fills any still-unset origin with the texture's centre. GetOrigin,
 * GetOriginFlipped and GetClipRectangle then combine that origin with the per-frame rectangle and
 * offset, and ClearAllNonSharedLoaded drops the loaded flags so the next frame request reloads
 * those sheets.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TheBridge.Levels.Hub;
using TheBridge.GameElements;
namespace TheBridge.Rendering
{
    /// <summary>
    /// All state here is static and global, so every caller sees and changes the same arrays. Each
    /// array is sized from an EnumLength member, so any enum value below EnumLength indexes
    /// straight into it, and adding a new enum member ahead of EnumLength grows every array without
    /// further changes.
    /// </summary>
    static class TextureStatic
    {
        /// <summary>
        /// Holds one texture per ImageType for images drawn whole rather than cut from a sprite
        /// sheet. A null or disposed entry counts as not loaded, and Get reacts by trying
        /// AddLevelImage for that type.
        /// </summary>
        public static Texture2D[] SingleImages = new Texture2D[(int)ImageType.EnumLength];
        /// <summary>
        /// Holds whole sprite-sheet textures, indexed by SpriteSheetIdentifier rather than
        /// ImageType. Many ImageType frames can point at the same sheet through
        /// SpriteData.SpriteSheet, so one load here serves all of them.
        /// </summary>
        public static Texture2D[] SpriteSheetImages = new Texture2D[(int)SpriteSheetIdentifier.EnumLength];
        /// <summary>
        /// Holds the draw origin of each ImageType in texture pixels. The entry holds
        /// nullVector2Identifier until it is set, either by hand in Load or from the texture size
        /// in AddOrigin. GetOrigin and GetOriginFlipped check for that sentinel before using the
        /// value.
        /// </summary>
        public static Vector2[] Origins = new Vector2[(int)ImageType.EnumLength];
        /// <summary>
        /// A null entry marks a plain image found in SingleImages. Otherwise the inner array has
        /// one SpriteData per animation frame (sheet, source rectangle and origin offset). It is
        /// indexed by frame modulo NumberOfAnimationFrames, so it needs at least that many entries.
        /// </summary>
        public static SpriteData[][] Sprites = new SpriteData[(int)ImageType.EnumLength][];
        /// <summary>
        /// The count is the divisor of every frame % GetFrames(...) below, and a zero divisor
        /// throws DivideByZeroException. The array starts as all zeros, so until Load has set every
        /// entry to 1, any frame-taking method throws.
        /// </summary>
        public static int[] NumberOfAnimationFrames = new int[(int)ImageType.EnumLength]; //Must be at least 1!
        /// <summary>
        /// A non-null entry supplies FilePath and the HasLoaded flag. The frame overload of Get
        /// uses them to load the sheet on demand through GameWorld.LevelContent, and
        /// ClearAllNonSharedLoaded resets them.
        /// </summary>
        public static SpriteSheetInfo[] NonSharedInfo = new SpriteSheetInfo[(int)SpriteSheetIdentifier.EnumLength]; //Null means shared

        /// <summary>
        /// Marks "origin not set yet" and is compared with exact Equals. An origin assigned exactly
        /// this value would therefore be treated as unset and replaced by the texture centre in
        /// AddOrigin.
        /// </summary>
        private static readonly Vector2 nullVector2Identifier = new Vector2(-12345678f, 87654321.3f);
        /// <summary>
        /// Only flips HasLoaded back to false on non-shared sheets; null entries (shared sheets)
        /// are skipped. Textures are neither disposed nor cleared, so the next Get for one of these
        /// sheets reloads it when outside the hub. Inside the hub, that Get keeps returning the old
        /// texture while it is still undisposed.
        /// </summary>
        public static void ClearAllNonSharedLoaded()
        {
            for (int i = 0; i < NonSharedInfo.Length; i++)
            {
                if (NonSharedInfo[i] != null)
                {
                    NonSharedInfo[i].HasLoaded = false;
                }
            }
        }
        /// <summary>
        /// Must run before any texture is fetched or any frame-taking method is called, since it
        /// supplies the non-zero frame counts. Calling it again after textures are loaded resets
        /// origins to the sentinel. Get does not call AddOrigin for a texture it already holds, so
        /// GetOrigin then returns Vector2.Zero for those images until they are loaded again.
        /// </summary>
        public static void Load()
        {
            // Resets every slot first so each ImageType without an explicit origin below keeps the
            // sentinel and is later centred by AddOrigin. Every type also starts as a one-frame
            // image, which keeps the modulo in the getters safe.
            for (int i = 0; i < Origins.Length; i++)
            {
                Origins[i] = nullVector2Identifier;
                NumberOfAnimationFrames[i] = 1;
            }

            // Explicit origins in texture pixels. AddOrigin only overwrites sentinel entries, so
            // these values survive every later load of the texture. A portrait and its NM
            // counterpart are given the same origin.
            Origins[(int)ImageType.Arrow] = new Vector2(10, 10);
            Origins[(int)ImageType.Portrait1] = new Vector2(240, 280);
            Origins[(int)ImageType.Portrait1NM] = new Vector2(240, 280);

            // House layers each get their own origin, since the layers have different sizes but
            // must line up when drawn at a shared position.
            Origins[(int)ImageType.HouseBackground] = new Vector2(933.5f, 960.5f);
            Origins[(int)ImageType.HouseForeground] = new Vector2(573, 594.5f);
            Origins[(int)ImageType.HouseInnerOverlay] = new Vector2(416.5f, 810);
            Origins[(int)ImageType.HouseOverlay] = new Vector2(765, 450.5f);
            Origins[(int)ImageType.HouseBackgroundColor] = new Vector2(450, 900);

            // Tree trunk, top and leaf-cover layers, plus their colour counterparts, each carry
            // separate pixel origins. The colour variants use different values from their plain
            // versions.
            Origins[(int)ImageType.Tree2Base] = new Vector2(990.5f, 165.5f);
            Origins[(int)ImageType.Tree2BaseColor] = new Vector2(964.5f, 234f);
            Origins[(int)ImageType.Tree2LeafCover] = new Vector2(918f, 187.5f);
            Origins[(int)ImageType.Tree2LeafCoverColor] = new Vector2(826f, 174.5f);
            Origins[(int)ImageType.Tree2Top] = new Vector2(787.5f, 133.5f);
            Origins[(int)ImageType.Tree2TopColor] = new Vector2(688.5f, 115f);
            Origins[(int)ImageType.HangingLantern] = new Vector2(446, 163);
            Origins[(int)ImageType.HangingLanternBlue] = new Vector2(229.5f, 112.5f);

            Origins[(int)ImageType.BackgroundSea] = new Vector2(420, 480);
            Origins[(int)ImageType.BackgroundCountrysideColor] = new Vector2(420, 480);

            // Hallway and bust origins. Several World2 entries and the W2 to W4 busts share the
            // same value, while W1Bust and W1BustMirrored differ from each other.
            Origins[(int)ImageType.World1Hallway] = new Vector2(30, 250);
            Origins[(int)ImageType.World1Hallway2] = new Vector2(400, 100);
            Origins[(int)ImageType.World2Hallway] = new Vector2(400, 100);
            Origins[(int)ImageType.World2Hallway2] = new Vector2(400, 100);
            Origins[(int)ImageType.World3Hallway] = new Vector2(60, 440);
            Origins[(int)ImageType.World3Hallway2] = new Vector2(60, 570);
            Origins[(int)ImageType.World4Hallway] = new Vector2(60, 440);
            Origins[(int)ImageType.World4Hallway2] = new Vector2(60, 340);
            Origins[(int)ImageType.W1Bust] = new Vector2(209, 100);
            Origins[(int)ImageType.W2Bust] = new Vector2(225, 264);
            Origins[(int)ImageType.W3Bust] = new Vector2(225, 264);
            Origins[(int)ImageType.W4Bust] = new Vector2(225, 264);
            Origins[(int)ImageType.W4BustMirrored] = new Vector2(225, 264);
            Origins[(int)ImageType.W1BustMirrored] = new Vector2(440, 100);

            // Many World 1 background layers share one origin, so they align on a single draw
            // position.
            Origins[(int)ImageType.W1L1Background1] = new Vector2(408, 446.5f);
            Origins[(int)ImageType.W1L2Background1] = new Vector2(408, 446.5f);
            Origins[(int)ImageType.W1L3Background1] = new Vector2(408, 446.5f);
            Origins[(int)ImageType.W1L4Background1] = new Vector2(408, 446.5f);
            Origins[(int)ImageType.W1L5Background2] = new Vector2(408, 446.5f);
            Origins[(int)ImageType.W1L6Background1] = new Vector2(408, 446.5f);
            Origins[(int)ImageType.W1L8Background1] = new Vector2(408, 446.5f);
            Origins[(int)ImageType.W1L8Background1b] = new Vector2(408, 446.5f);
            Origins[(int)ImageType.W1L8Background1c] = new Vector2(408, 446.5f);

            Origins[(int)ImageType.W1L3Background2] = new Vector2(653.5f, 450.5f);
            Origins[(int)ImageType.W1L4Background2] = new Vector2(415, 695.5f);

            Origins[(int)ImageType.W1L7Background1] = new Vector2(587.5f, 447.5f);
            Origins[(int)ImageType.W1L7Background2] = new Vector2(587.5f, 447.5f);
            Origins[(int)ImageType.W1L7Background3] = new Vector2(411.5f, 629f);
            Origins[(int)ImageType.W1L7Overlay1] = new Vector2(411.5f, 629f);

            Origins[(int)ImageType.W2L1Background1] = new Vector2(838.5f, 981f);
            Origins[(int)ImageType.W2L2Background2] = new Vector2(627f, 636);

            Origins[(int)ImageType.W2L9Background1] = new Vector2(484.5f, 572f);
            Origins[(int)ImageType.W2L5Background3] = new Vector2(850, 825f);
            Origins[(int)ImageType.W2L7Background3] = new Vector2(1100, 325);
            Origins[(int)ImageType.W2L1Arch] = new Vector2(750, 925);

            // Vector2 scalar multiplication doubles both components: the hour hand gets (186,
            // 1122) and the minute hand gets (149, 1628).
            Origins[(int)ImageType.ClockHourHand] = 2 * new Vector2(93, 561);
            Origins[(int)ImageType.ClockMinuteHand] = 2 * new Vector2(74.5f, 814);
            Origins[(int)ImageType.W3L1Overlay1] = new Vector2(349, 8);
            Origins[(int)ImageType.W3L1Overlay2] = new Vector2(349, 8);

            Origins[(int)ImageType.W4LAOverlay1] = new Vector2(468, 459);
            Origins[(int)ImageType.W4LAOverlay2] = new Vector2(468, 459);
            // These two loaders run after the reset loop and after the explicit origins, so
            // whatever they assign is not overwritten by this method. Their values do not depend
            // on the order of the assignments above.
            TextureStaticAutoGenerated.Load();
            TheBridge.GameElements.Loader.LoadShared();
        }

        /// <summary>
        /// Maps an ImageType to an asset name relative to the content root, written with
        /// backslashes and no file extension as the content pipeline expects. Any type without a
        /// case falls through to null. AddLevelImage checks for that null and refuses to load,
        /// while AddImage passes it straight to ContentManager.Load inside its try, where the
        /// resulting exception is swallowed.
        /// </summary>
        public static string GetImageLocation(ImageType imageType)
        {
            // Pure lookup with no state. Several types intentionally resolve to the same asset,
            // and the case order has no effect on the result.
            switch (imageType)
            {
                case ImageType.Blank:
                    return @"Art\Misc\Blank";
                case ImageType.BlankWhite:
                    return @"Art\Misc\BlankWhite";
                case ImageType.BlankSemiBlue:
                    return @"Art\Misc\BlankSemiBlue";
                case ImageType.Vignette:
                    return @"Art\Misc\Vignette";
                case ImageType.ControllerInfoBackground:
                    return @"Art\Misc\controller_screen";
                case ImageType.DoorwayInvertedNoBricks:
                    return @"Art\Misc\doorway_no_bricks_inverse";
                case ImageType.Tree2Base:
                    return @"Art\Misc\Tree2Trunk";
                case ImageType.Tree2Top:
                    return @"Art\Misc\Tree2Top";
                case ImageType.Tree2LeafCover:
                    return @"Art\Misc\leave_cover";
                case ImageType.Tree2LeafCoverColor:
                    return @"Art\Misc\c_leave_cover";
                case ImageType.Tree2BaseColor:
                    return @"Art\Misc\c_Tree2Trunk";
                case ImageType.Tree2TopColor:
                    return @"Art\Misc\c_Tree2Top";
                case ImageType.HouseBackground:
                    return @"Art\Scenery\House\houseBackground";
                case ImageType.HouseForeground:
                    return @"Art\Scenery\House\houseForeground";
                case ImageType.HouseBackgroundColor:
                    return @"Art\Scenery\House\c_house_background";
                case ImageType.HouseForegroundColor:
                    return @"Art\Scenery\House\c_house_foreground";
                case ImageType.HouseOverlay:
                    return @"Art\Scenery\House\houseOverlay";
                case ImageType.HouseInnerOverlay:
                    return @"Art\Scenery\House\houseInnerOverlay";
                case ImageType.BackgroundCanyon:
                    return @"Art\Backgrounds\canyon";
                case ImageType.BackgroundValley:
                    return @"Art\Backgrounds\valley";
                case ImageType.BackgroundSea:
                    return @"Art\Backgrounds\sea";
                case ImageType.BackgroundRuins:
                    return @"Art\Backgrounds\ruins";
                case ImageType.BackgroundCountryside:
                    return @"Art\Backgrounds\countryside_wrapped";
                case ImageType.BackgroundCountrysideColor:
                    return @"Art\Backgrounds\c_countryside_wrapped";
                case ImageType.SkyGradientColor:
                    return @"Art\Backgrounds\c_sky_gradient";
                case ImageType.SkyGradientHalf:
                    return @"Art\Backgrounds\sky_gradient_half";
                case ImageType.KeyBlock:
                    return @"Art\Misc\key_block";
                case ImageType.VortexBlock:
                    return @"Art\Misc\vortex_block";
                case ImageType.DeathBallOverlayBlue:
                    return @"Art\DeathBall\ball_overlay_blue";
                case ImageType.KeyBlue:
                    return @"Art\Misc\keyBlue";
                case ImageType.Backdrop:
                    return @"Art\Misc\backdrop";
                // Three ImageTypes resolve to the same endScreen asset. When they are loaded
                // through the same ContentManager, its cache hands back one shared Texture2D, so
                // their slots can hold the same instance. Disposing one slot then leaves a
                // disposed texture in the others.
                case ImageType.EndBackground:
                    return @"Art\Backgrounds\endScreen";
                case ImageType.ControllerScreenBackground:
                    return @"Art\Backgrounds\endScreen";
                case ImageType.CreditsScreenBackground:
                    return @"Art\Backgrounds\endScreen";
                case ImageType.TheBridge:
                    return @"Art\Backgrounds\theBridge";
                case ImageType.TheBridge2:
                    return @"Art\Backgrounds\theBridge2";
                case ImageType.NMOverlay:
                    return @"Art\Backgrounds\NMOverlay";
                case ImageType.VeilScreenOverlay:
                    return @"Art\Backgrounds\VeilScreenOverlay";

                // Hanging decorations come in plain, mask and blue versions, each a separate asset
                // under Art\Misc.
                case ImageType.HangingDish:
                    return @"Art\Misc\hanging_dish";
                case ImageType.HangingLantern:
                    return @"Art\Misc\hanging_lantern";
                case ImageType.HangingLanternMask:
                    return @"Art\Misc\hanging_lantern_mask";
                case ImageType.HangingLanternBlue:
                    return @"Art\Misc\hanging_lantern_blue";
                case ImageType.HangingPlanter:
                    return @"Art\Misc\hanging_planter";
                case ImageType.HangingPlanterMask:
                    return @"Art\Misc\hanging_planter_mask";
                case ImageType.HangingPlanterBlue:
                    return @"Art\Misc\hanging_planter_blue";
                // Loading portraits come in numbered pairs. The plain entry reads
                // "<name>_portrait", and the "b" entry reads the same name with an "nm_" prefix,
                // as with the NM hallway portraits and busts further down.
                case ImageType.LoadingPortrait0:
                    return @"Art\Portraits\loft_portrait";
                case ImageType.LoadingPortrait0b:
                    return @"Art\Portraits\nm_loft_portrait";
                case ImageType.LoadingPortrait1:
                    return @"Art\Portraits\library_portrait";
                case ImageType.LoadingPortrait1b:
                    return @"Art\Portraits\nm_library_portrait";
                case ImageType.LoadingPortrait2:
                    return @"Art\Portraits\menace_portrait";
                case ImageType.LoadingPortrait2b:
                    return @"Art\Portraits\nm_menace_portrait";
                case ImageType.LoadingPortrait3:
                    return @"Art\Portraits\courtyard_portrait";
                case ImageType.LoadingPortrait3b:
                    return @"Art\Portraits\nm_courtyard_portrait";
                case ImageType.LoadingPortrait4:
                    return @"Art\Portraits\spiral_portrait";
                case ImageType.LoadingPortrait4b:
                    return @"Art\Portraits\nm_spiral_portrait";
                case ImageType.LoadingPortrait5:
                    return @"Art\Portraits\nook_portrait";
                case ImageType.LoadingPortrait5b:
                    return @"Art\Portraits\nm_nook_portrait";
                case ImageType.LoadingPortrait6:
                    return @"Art\Portraits\vortex_portrait";
                case ImageType.LoadingPortrait6b:
                    return @"Art\Portraits\nm_vortex_portrait";
                case ImageType.LoadingPortrait7:
                    return @"Art\Portraits\precipice_portrait";
                case ImageType.LoadingPortrait7b:
                    return @"Art\Portraits\nm_precipice_portrait";
                case ImageType.LoadingPortrait8:
                    return @"Art\Portraits\lion_portrait";
                case ImageType.LoadingPortrait8b:
                    return @"Art\Portraits\nm_lion_portrait";
                case ImageType.LoadingPortrait9:
                    return @"Art\Portraits\pillars_portrait";
                case ImageType.LoadingPortrait9b:
                    return @"Art\Portraits\nm_pillars_portrait";
                case ImageType.LoadingPortrait10:
                    return @"Art\Portraits\mausoleum_portrait";
                case ImageType.LoadingPortrait10b:
                    return @"Art\Portraits\nm_mausoleum_portrait";
                case ImageType.LoadingPortrait11:
                    return @"Art\Portraits\memorial_portrait";
                case ImageType.LoadingPortrait11b:
                    return @"Art\Portraits\nm_memorial_portrait";
                case ImageType.LoadingPortrait12:
                    return @"Art\Portraits\inversion_portrait";
                case ImageType.LoadingPortrait12b:
                    return @"Art\Portraits\nm_inversion_portrait";
                case ImageType.LoadingPortrait13:
                    return @"Art\Portraits\timepiece_portrait";
                case ImageType.LoadingPortrait13b:
                    return @"Art\Portraits\nm_timepiece_portrait";
                case ImageType.LoadingPortrait14:
                    return @"Art\Portraits\aftermath_portrait";
                case ImageType.LoadingPortrait14b:
                    return @"Art\Portraits\nm_aftermath_portrait";
                case ImageType.LoadingPortrait15:
                    return @"Art\Portraits\antique_portrait";
                case ImageType.LoadingPortrait15b:
                    return @"Art\Portraits\nm_antique_portrait";
                case ImageType.LoadingPortrait16:
                    return @"Art\Portraits\corridor_portrait";
                case ImageType.LoadingPortrait16b:
                    return @"Art\Portraits\nm_corridor_portrait";
                case ImageType.LoadingPortrait17:
                    return @"Art\Portraits\garden_portrait";
                case ImageType.LoadingPortrait17b:
                    return @"Art\Portraits\nm_garden_portrait";
                case ImageType.LoadingPortrait18:
                    return @"Art\Portraits\veil_portrait";
                case ImageType.LoadingPortrait18b:
                    return @"Art\Portraits\nm_veil_portrait";
                case ImageType.LoadingPortrait19:
                    return @"Art\Portraits\rook_portrait";
                case ImageType.LoadingPortrait19b:
                    return @"Art\Portraits\nm_rook_portrait";
                case ImageType.LoadingPortrait20:
                    return @"Art\Portraits\bend_portrait";
                case ImageType.LoadingPortrait20b:
                    return @"Art\Portraits\nm_bend_portrait";
                case ImageType.LoadingPortrait21:
                    return @"Art\Portraits\triad_portrait";
                case ImageType.LoadingPortrait21b:
                    return @"Art\Portraits\nm_triad_portrait";
                case ImageType.LoadingPortrait22:
                    return @"Art\Portraits\intersection_portrait";
                case ImageType.LoadingPortrait22b:
                    return @"Art\Portraits\nm_intersection_portrait";
                case ImageType.LoadingPortrait23:
                    return @"Art\Portraits\archway_portrait";
                case ImageType.LoadingPortrait23b:
                    return @"Art\Portraits\nm_archway_portrait";
                case ImageType.TyCreditsPicture:
                    return @"Art\Portraits\ty_portrait";
                case ImageType.MarioCreditsPicture:
                    return @"Art\Portraits\mario_portrait";
                case ImageType.QuantumLogo:
                    return @"Art\Misc\qag logo";
                case ImageType.ZalnolixLogo:
                    return @"Art\Misc\zalnolixLogo";
                case ImageType.AlveNixLogo:
                    return @"Art\Misc\alveNixLogo";

                // Hallway assets. The NM portrait entries prefix "NM-", and the mirrored busts
                // read files prefixed "NM_" rather than flipped copies of the plain busts.
                case ImageType.World1Hallway:
                    return @"Art\Hallways\World1hallway";
                case ImageType.World1Hallway2:
                    return @"Art\Hallways\World1hallway2";
                case ImageType.World2Hallway:
                    return @"Art\Hallways\World2hallway";
                case ImageType.World2Hallway2:
                    return @"Art\Hallways\World2hallway2";
                case ImageType.World3Hallway:
                    return @"Art\Hallways\World3hallway";
                case ImageType.World3Hallway2:
                    return @"Art\Hallways\World3hallway2";
                case ImageType.World4Hallway:
                    return @"Art\Hallways\World4hallway";
                case ImageType.World4Hallway2:
                    return @"Art\Hallways\World4hallway2";
                case ImageType.HallwayOverlay:
                    return @"Art\Hallways\hallwayOverlay";
                case ImageType.Portrait1:
                    return @"Art\Hallways\W1-Hall-Portrait";
                case ImageType.Portrait2:
                    return @"Art\Hallways\W2-Hall-Portrait";
                case ImageType.Portrait3:
                    return @"Art\Hallways\W3-Hall-Portrait";
                case ImageType.Portrait4:
                    return @"Art\Hallways\W4-Hall-Portrait";
                case ImageType.Portrait1NM:
                    return @"Art\Hallways\NM-W1-Hall-Portrait";
                case ImageType.Portrait2NM:
                    return @"Art\Hallways\NM-W2-Hall-Portrait";
                case ImageType.Portrait3NM:
                    return @"Art\Hallways\NM-W3-Hall-Portrait";
                case ImageType.Portrait4NM:
                    return @"Art\Hallways\NM-W4-Hall-Portrait";
                case ImageType.W1Bust:
                    return @"Art\Hallways\W1_bust";
                case ImageType.W2Bust:
                    return @"Art\Hallways\W2_bust";
                case ImageType.W3Bust:
                    return @"Art\Hallways\W3_bust";
                case ImageType.W4Bust:
                    return @"Art\Hallways\W4_bust";
                case ImageType.W1BustMirrored:
                    return @"Art\Hallways\NM_W1_bust";
                case ImageType.W2BustMirrored:
                    return @"Art\Hallways\NM_W2_bust";
                case ImageType.W3BustMirrored:
                    return @"Art\Hallways\NM_W3_bust";
                case ImageType.W4BustMirrored:
                    return @"Art\Hallways\NM_W4_bust";

                // Hub pieces. The plain files are "hub_piece_NN", and the colour variants in the
                // next block reuse the same name with a "c_" prefix, the same convention used by
                // the tree, house and background colour assets.
                case ImageType.HubPiece1:
                    return @"Art\Hub\hub_piece_01";
                case ImageType.HubPiece1B:
                    return @"Art\Hub\hub_piece_01B";
                case ImageType.HubPiece2:
                    return @"Art\Hub\hub_piece_02";
                case ImageType.HubPiece3:
                    return @"Art\Hub\hub_piece_03";
                case ImageType.HubPiece4:
                    return @"Art\Hub\hub_piece_04";
                case ImageType.HubPiece5:
                    return @"Art\Hub\hub_piece_05";
                case ImageType.HubPiece6:
                    return @"Art\Hub\hub_piece_06";
                case ImageType.HubPiece7:
                    return @"Art\Hub\hub_piece_07";

                case ImageType.HubPiece1Color:
                    return @"Art\Hub\c_hub_piece_01";
                case ImageType.HubPiece1BColor:
                    return @"Art\Hub\c_hub_piece_01b";
                case ImageType.HubPiece2Color:
                    return @"Art\Hub\c_hub_piece_02";
                case ImageType.HubPiece3Color:
                    return @"Art\Hub\c_hub_piece_03";
                case ImageType.HubPiece4Color:
                    return @"Art\Hub\c_hub_piece_04";
                case ImageType.HubPiece5Color:
                    return @"Art\Hub\c_hub_piece_05";
                case ImageType.HubPiece6Color:
                    return @"Art\Hub\c_hub_piece_06";
                case ImageType.HubPiece7Color:
                    return @"Art\Hub\c_hub_piece_07";
                case ImageType.Arrow:
                    return @"Art\Misc\arrow";
                case ImageType.OverlayTexture:
                    return @"Art\Misc\OverlayTexture";

                // Basement art lives under the Hub folder: numbered backgrounds and overlays plus
                // the block's shadow, background, mask and blue layers.
                case ImageType.BasementBlue:
                    return @"Art\Hub\basementBlue";
                case ImageType.BasementBackground0:
                    return @"Art\Hub\basementBackground0";
                case ImageType.BasementBackground1:
                    return @"Art\Hub\basementBackground1";
                case ImageType.BasementBackground2:
                    return @"Art\Hub\basementBackground2";
                case ImageType.BasementBackground3:
                    return @"Art\Hub\basementBackground3";
                case ImageType.BasementBackground4:
                    return @"Art\Hub\basementBackground4";
                case ImageType.BasementBackground5:
                    return @"Art\Hub\basementBackground5";
                case ImageType.BasementOverlay0:
                    return @"Art\Hub\basementOverlay0";
                case ImageType.BasementOverlay1:
                    return @"Art\Hub\basementOverlay1";
                case ImageType.BasementOverlay2:
                    return @"Art\Hub\basementOverlay2";
                case ImageType.BasementOverlay3:
                    return @"Art\Hub\basementOverlay3";
                case ImageType.BasementOverlay4:
                    return @"Art\Hub\basementOverlay4";
                case ImageType.BasementOverlay5:
                    return @"Art\Hub\basementOverlay5";
                case ImageType.BasementOverlay6:
                    return @"Art\Hub\basementOverlay6";
                case ImageType.BasementOverlay7:
                    return @"Art\Hub\basementOverlay7";
                case ImageType.BasementOverlay8:
                    return @"Art\Hub\basementOverlay8";
                case ImageType.BasementBlockShadow:
                    return @"Art\Hub\basementBlockShadow";
                case ImageType.BasementBlockBackground:
                    return @"Art\Hub\basementBlockBackground";
                case ImageType.BasementBlockBackgroundMask:
                    return @"Art\Hub\basementBlockBackgroundMASK";
                case ImageType.BasementBlockBlue:
                    return @"Art\Hub\basementBlockBlue";

                // The tower set maps enum names onto differently named files, for example
                // ImpossibleDebris1 to structure_01, so the enum name alone does not give the file
                // name.
                case ImageType.TowerBackground:
                    return @"Art\Tower\bridge_starscape";
                case ImageType.BridgeTileBackground:
                    return @"Art\Tower\bridge_base";
                case ImageType.BridgeTileOverlay:
                    return @"Art\Tower\bridge_overlay";
                case ImageType.BridgeTileBackgroundStart:
                    return @"Art\Tower\bridge_base_start";
                case ImageType.BridgeTileOverlayStart:
                    return @"Art\Tower\bridge_overlay_start";
                case ImageType.ImpossibleDebris1:
                    return @"Art\Tower\structure_01";
                case ImageType.ImpossibleDebris2:
                    return @"Art\Tower\structure_02";
                case ImageType.ImpossibleDebris3:
                    return @"Art\Tower\structure_03";
                case ImageType.ImpossibleDebris4:
                    return @"Art\Tower\structure_04";
                case ImageType.ImpossibleDebris5:
                    return @"Art\Tower\structure_05";

                // From here on, level art sits in one folder per level named W<world>L<level>,
                // with Piece, Overlay and Background files numbered inside it.
                case ImageType.W1L1Piece1:
                    return @"Art\W1L1\W1L1Piece1";
                case ImageType.W1L1Piece2:
                    return @"Art\W1L1\W1L1Piece2";
                case ImageType.W1L1Piece3:
                    return @"Art\W1L1\W1L1Piece3";
                case ImageType.W1L1Piece4:
                    return @"Art\W1L1\W1L1Piece4";
                case ImageType.W1L1Piece5:
                    return @"Art\W1L1\W1L1Piece5";
                case ImageType.W1L1Piece6:
                    return @"Art\W1L1\W1L1Piece6";
                case ImageType.W1L1Overlay1:
                    return @"Art\W1L1\W1L1Overlay1";
                case ImageType.W1L1Overlay2:
                    return @"Art\W1L1\W1L1Overlay2";
                case ImageType.W1L1Overlay3:
                    return @"Art\W1L1\W1L1Overlay3";
                case ImageType.W1L1Overlay4:
                    return @"Art\W1L1\W1L1Overlay4";
                case ImageType.W1L1Overlay5:
                    return @"Art\W1L1\W1L1Overlay5";
                case ImageType.W1L1Overlay6:
                    return @"Art\W1L1\W1L1Overlay6";
                case ImageType.W1L1Overlay7:
                    return @"Art\W1L1\W1L1Overlay7";
                case ImageType.W1L1Overlay8:
                    return @"Art\W1L1\W1L1Overlay8";
                case ImageType.W1L1Overlay9:
                    return @"Art\W1L1\W1L1Overlay9";
                case ImageType.W1L1Pillar1Collide:
                    return @"Art\W1L1\W1L1Pillar1Collide";
                case ImageType.W1L1PillarLeftTop:
                    return @"Art\W1L1\W1L1PillarLeftTop";
                case ImageType.W1L1PillarLeftBottom:
                    return @"Art\W1L1\W1L1PillarLeftBottom";
                case ImageType.W1L1PillarRightTopCollide:
                    return @"Art\W1L1\W1L1PillarRightTopCollide";
                case ImageType.W1L1PillarRightTopOverlay:
                    return @"Art\W1L1\W1L1PillarRightTopOverlay";
                case ImageType.W1L1PillarRightBottomCollide:
                    return @"Art\W1L1\W1L1PillarRightBottomCollide";
                case ImageType.W1L1PillarRightBottomOverlay:
                    return @"Art\W1L1\W1L1PillarRightBottomOverlay";
                case ImageType.W1L1MiddleOverlay:
                    return @"Art\W1L1\W1L1MiddleOverlay";
                case ImageType.W1L1Background1:
                    return @"Art\W1L1\W1L1Background1";

                case ImageType.W1L2Overlay1:
                    return @"Art\W1L2\W1L2Overlay1";
                case ImageType.W1L2Overlay2:
                    return @"Art\W1L2\W1L2Overlay2";
                case ImageType.W1L2Overlay3:
                    return @"Art\W1L2\W1L2Overlay3";
                case ImageType.W1L2Overlay4:
                    return @"Art\W1L2\W1L2Overlay4";
                case ImageType.W1L2Overlay5:
                    return @"Art\W1L2\W1L2Overlay5";
                case ImageType.W1L2Overlay6:
                    return @"Art\W1L2\W1L2Overlay6";
                case ImageType.W1L2Overlay7:
                    return @"Art\W1L2\W1L2Overlay7";
                case ImageType.W1L2Overlay8:
                    return @"Art\W1L2\W1L2Overlay8";
                case ImageType.W1L2Overlay9:
                    return @"Art\W1L2\W1L2Overlay9";
                case ImageType.W1L2Piece1:
                    return @"Art\W1L2\W1L2Piece1";
                case ImageType.W1L2Piece2:
                    return @"Art\W1L2\W1L2Piece2";
                case ImageType.W1L2Piece3:
                    return @"Art\W1L2\W1L2Piece3";
                case ImageType.W1L2Piece4:
                    return @"Art\W1L2\W1L2Piece4";
                case ImageType.W1L2Piece5:
                    return @"Art\W1L2\W1L2Piece5";
                case ImageType.W1L2Piece6:
                    return @"Art\W1L2\W1L2Piece6";
                case ImageType.W1L2Piece7:
                    return @"Art\W1L2\W1L2Piece7";
                case ImageType.W1L2BlockCollide:
                    return @"Art\W1L2\W1L2BlockCollide";
                case ImageType.W1L2BlockShadow:
                    return @"Art\W1L2\W1L2BlockShadow";
                case ImageType.W1L2Background1:
                    return @"Art\W1L2\W1L2Background1";

                // The TheMenace types read their files from the W1L7 folder. Their file names
                // follow the W1L7 pattern even though the enum names do not.
                case ImageType.TheMenaceBackground1:
                    return @"Art\W1L7\W1L7Background1";
                case ImageType.TheMenaceBackground2:
                    return @"Art\W1L7\W1L7Background2";
                case ImageType.TheMenaceBackground3:
                    return @"Art\W1L7\W1L7Background3";
                case ImageType.TheMenaceOverlay1:
                    return @"Art\W1L7\W1L7Overlay1";
                case ImageType.TheMenaceOverlay2:
                    return @"Art\W1L7\W1L7Overlay2";
                case ImageType.TheMenaceOverlay3:
                    return @"Art\W1L7\W1L7Overlay3";
                case ImageType.TheMenaceOverlay4:
                    return @"Art\W1L7\W1L7Overlay4";

                case ImageType.W1L3Overlay1:
                    return @"Art\W1L3\W1L3Overlay1";
                case ImageType.W1L3Overlay2:
                    return @"Art\W1L3\W1L3Overlay2";
                case ImageType.W1L3Overlay3:
                    return @"Art\W1L3\W1L3Overlay3";
                case ImageType.W1L3Overlay4:
                    return @"Art\W1L3\W1L3Overlay4";
                case ImageType.W1L3Overlay5:
                    return @"Art\W1L3\W1L3Overlay5";
                case ImageType.W1L3Overlay6:
                    return @"Art\W1L3\W1L3Overlay6";
                case ImageType.W1L3Overlay7:
                    return @"Art\W1L3\W1L3Overlay7";
                case ImageType.W1L3Piece1:
                    return @"Art\W1L3\W1L3Piece1";
                case ImageType.W1L3Piece2:
                    return @"Art\W1L3\W1L3Piece2";
                case ImageType.W1L3Piece3:
                    return @"Art\W1L3\W1L3Piece3";
                case ImageType.W1L3Piece4:
                    return @"Art\W1L3\W1L3Piece4";
                case ImageType.W1L3Piece5:
                    return @"Art\W1L3\W1L3Piece5";
                case ImageType.W1L3Piece6:
                    return @"Art\W1L3\W1L3Piece6";
                case ImageType.W1L3Piece7:
                    return @"Art\W1L3\W1L3Piece7";
                case ImageType.W1L3Piece8:
                    return @"Art\W1L3\W1L3Piece8";
                case ImageType.W1L3Piece9:
                    return @"Art\W1L3\W1L3Piece9";
                case ImageType.W1L3Piece10:
                    return @"Art\W1L3\W1L3Piece10";
                case ImageType.W1L3Piece11:
                    return @"Art\W1L3\W1L3Piece11";
                case ImageType.W1L3Piece12:
                    return @"Art\W1L3\W1L3Piece12";
                case ImageType.W1L3Piece13:
                    return @"Art\W1L3\W1L3Piece13";
                case ImageType.W1L3Piece14:
                    return @"Art\W1L3\W1L3Piece14";
                case ImageType.W1L3Piece15:
                    return @"Art\W1L3\W1L3Piece15";
                case ImageType.W1L3Piece16:
                    return @"Art\W1L3\W1L3Piece16";
                case ImageType.W1L3Piece17:
                    return @"Art\W1L3\W1L3Piece17";
                case ImageType.W1L3Background1:
                    return @"Art\W1L3\W1L3Background1";
                case ImageType.W1L3Background2:
                    return @"Art\W1L3\W1L3Background2";
                case ImageType.W1L3Background3:
                    return @"Art\W1L3\W1L3Background3";
                case ImageType.W1L3Background4:
                    return @"Art\W1L3\W1L3Background4";

                case ImageType.W1L4Overlay1:
                    return @"Art\W1L4\W1l4Overlay1";
                case ImageType.W1L4Overlay2:
                    return @"Art\W1L4\W1l4Overlay2";
                case ImageType.W1L4Overlay3:
                    return @"Art\W1L4\W1l4Overlay3";
                case ImageType.W1L4Overlay4:
                    return @"Art\W1L4\W1l4Overlay4";
                case ImageType.W1L4Background1:
                    return @"Art\W1L4\W1L4Background1";
                case ImageType.W1L4Background2:
                    return @"Art\W1L4\W1L4Background2";
                case ImageType.W1L4Piece1:
                    return @"Art\W1L4\W1L4Piece1";
                case ImageType.W1L4Piece2:
                    return @"Art\W1L4\W1L4Piece2";
                case ImageType.W1L4Piece3:
                    return @"Art\W1L4\W1L4Piece3";
                case ImageType.W1L4Piece4:
                    return @"Art\W1L4\W1L4Piece4";
                case ImageType.W1L4Piece5:
                    return @"Art\W1L4\W1L4Piece5";
                case ImageType.W1L4Piece6:
                    return @"Art\W1L4\W1L4Piece6";
                case ImageType.W1L4Piece7:
                    return @"Art\W1L4\W1L4Piece7";
                case ImageType.W1L4Piece9:
                    return @"Art\W1L4\W1L4Piece9";
                case ImageType.W1L4Piece11:
                    return @"Art\W1L4\W1L4Piece11";
                case ImageType.W1L4NMBlue:
                    return @"Art\W1L4\W1L4NMBlue";

                // Only some World 1 level 5 overlays and backgrounds are mapped, plus a button
                // overlay whose file name does not follow the level prefix.
                case ImageType.W1L5Overlay3:
                    return @"Art\W1L5\W1L5Overlay3";
                case ImageType.W1L5Overlay4:
                    return @"Art\W1L5\W1L5Overlay4";
                case ImageType.W1L5ButtonOverlay:
                    return @"Art\W1L5\button_overlay";
                case ImageType.W1L5Background2:
                    return @"Art\W1L5\W1L5Background2";
                case ImageType.W1L5Background3:
                    return @"Art\W1L5\W1L5Background3";
                case ImageType.W1L5Background4:
                    return @"Art\W1L5\W1L5Background4";
                case ImageType.W1L5Background5:
                    return @"Art\W1L5\W1L5Background5";
                case ImageType.W1L5Background6:
                    return @"Art\W1L5\W1L5Background6";

                case ImageType.W1L6Overlay1:
                    return @"Art\W1L6\W1L6Overlay1";
                case ImageType.W1L6Overlay2:
                    return @"Art\W1L6\W1L6Overlay2";
                case ImageType.W1L6Overlay3:
                    return @"Art\W1L6\W1L6Overlay3";
                case ImageType.W1L6Overlay4:
                    return @"Art\W1L6\W1L6Overlay4";
                case ImageType.W1L6Overlay5:
                    return @"Art\W1L6\W1L6Overlay5";
                case ImageType.W1L6Overlay6:
                    return @"Art\W1L6\W1L6Overlay6";
                case ImageType.W1L6Overlay7:
                    return @"Art\W1L6\W1L6Overlay7";
                case ImageType.W1L6Overlay8:
                    return @"Art\W1L6\W1L6Overlay8";
                case ImageType.W1L6Overlay9:
                    return @"Art\W1L6\W1L6Overlay9";
                case ImageType.W1L6Background1:
                    return @"Art\W1L6\W1L6Background1";
                case ImageType.W1L6Background2:
                    return @"Art\W1L6\W1L6Background2";

                case ImageType.W1L8Overlay1:
                    return @"Art\W1L8\W1L8Overlay1";
                case ImageType.W1L8Overlay1b:
                    return @"Art\W1L8\W1L8Overlay1b";
                case ImageType.W1L8Overlay2:
                    return @"Art\W1L8\W1L8Overlay2";
                case ImageType.W1L8Overlay2b:
                    return @"Art\W1L8\W1L8Overlay2b";
                case ImageType.W1L8Overlay3:
                    return @"Art\W1L8\W1L8Overlay3";
                case ImageType.W1L8Overlay4:
                    return @"Art\W1L8\W1L8Overlay4";
                case ImageType.W1L8Overlay5:
                    return @"Art\W1L8\W1L8Overlay5";
                case ImageType.W1L8Overlay6:
                    return @"Art\W1L8\W1L8Overlay6";
                case ImageType.W1L8Overlay7:
                    return @"Art\W1L8\W1L8Overlay7";
                case ImageType.W1L8Overlay8:
                    return @"Art\W1L8\W1L8Overlay8";
                case ImageType.W1L8Background1:
                    return @"Art\W1L8\W1L8Background1";
                case ImageType.W1L8Background1b:
                    return @"Art\W1L8\W1L8Background1b";
                case ImageType.W1L8Background1c:
                    return @"Art\W1L8\W1L8Background1c";
                case ImageType.W1L8Background1d:
                    return @"Art\W1L8\W1L8Background1d";
                case ImageType.W1L8Background2:
                    return @"Art\W1L8\W1L8Background2";
                case ImageType.W1L8Background2b:
                    return @"Art\W1L8\W1L8Background2b";
                case ImageType.W1L8Background3:
                    return @"Art\W1L8\W1L8Background3";
                case ImageType.W1L8Background4:
                    return @"Art\W1L8\W1L8Background4";
                case ImageType.W1L8Background5:
                    return @"Art\W1L8\W1L8Background5";
                case ImageType.W1L8Coverup1:
                    return @"Art\W1L8\W1L8Coverup1";

                case ImageType.W4L1Overlay1:
                    return @"Art\W4L1\W4L1Overlay1";
                case ImageType.W4L1Overlay2:
                    return @"Art\W4L1\W4L1Overlay2";
                case ImageType.W4L1Overlay3:
                    return @"Art\W4L1\W4L1Overlay3";
                case ImageType.W4L1Overlay4:
                    return @"Art\W4L1\W4L1Overlay4";
                case ImageType.W4L1Overlay5:
                    return @"Art\W4L1\W4L1Overlay5";
                case ImageType.W4L1Background1:
                    return @"Art\W4L1\W4L1Background1";
                case ImageType.W4L1Background2:
                    return @"Art\W4L1\W4L1Background2";
                case ImageType.W4L1Background3:
                    return @"Art\W4L1\W4L1Background3";
                case ImageType.W4L1Coverup1:
                    return @"Art\W4L1\W4L1Coverup1";

                case ImageType.W4L2Overlay1:
                    return @"Art\W4L2\W4L2Overlay1";
                case ImageType.W4L2Overlay2:
                    return @"Art\W4L2\W4L2Overlay2";
                case ImageType.W4L2Overlay3:
                    return @"Art\W4L2\W4L2Overlay3";
                case ImageType.W4L2Overlay4:
                    return @"Art\W4L2\W4L2Overlay4";
                case ImageType.W4L2Overlay5:
                    return @"Art\W4L2\W4L2Overlay5";
                case ImageType.W4L2Background1:
                    return @"Art\W4L2\W4L2Background1";
                case ImageType.W4L2Background1b:
                    return @"Art\W4L2\W4L2Background1b";

                // World 2 level 1 has its own arch and planter files, and level 2 has a separate
                // pair under its own folder, so the two levels never share a texture through these
                // types.
                case ImageType.W2L1Piece1:
                    return @"Art\W2L1\W2L1Piece1";
                case ImageType.W2L1Piece2:
                    return @"Art\W2L1\W2L1Piece2";
                case ImageType.W2L1Piece3:
                    return @"Art\W2L1\W2L1Piece3";
                case ImageType.W2L1Piece4:
                    return @"Art\W2L1\W2L1Piece4";
                case ImageType.W2L1Piece5:
                    return @"Art\W2L1\W2L1Piece5";
                case ImageType.W2L1Piece6:
                    return @"Art\W2L1\W2L1Piece6";
                case ImageType.W2L1Piece7:
                    return @"Art\W2L1\W2L1Piece7";
                case ImageType.W2L1Piece8:
                    return @"Art\W2L1\W2L1Piece8";
                case ImageType.W2L1Piece9:
                    return @"Art\W2L1\W2L1Piece9";
                case ImageType.W2L1Piece10:
                    return @"Art\W2L1\W2L1Piece10";
                case ImageType.W2L1Piece11:
                    return @"Art\W2L1\W2L1Piece11";
                case ImageType.W2L1Overlay1:
                    return @"Art\W2L1\W2L1Overlay1";
                case ImageType.W2L1Overlay2:
                    return @"Art\W2L1\W2L1Overlay2";
                case ImageType.W2L1Overlay3:
                    return @"Art\W2L1\W2L1Overlay3";
                case ImageType.W2L1Overlay4:
                    return @"Art\W2L1\W2L1Overlay4";
                case ImageType.W2L1Overlay5:
                    return @"Art\W2L1\W2L1Overlay5";
                case ImageType.W2L1Background1:
                    return @"Art\W2L1\W2L1Background1";
                case ImageType.W2L1Arch:
                    return @"Art\W2L1\arch";
                case ImageType.W2L1Planter:
                    return @"Art\W2L1\planter";

                case ImageType.W2L2Background1:
                    return @"Art\W2L2\W2L2Background1";
                case ImageType.W2L2Background2:
                    return @"Art\W2L2\W2L2Background2";
                case ImageType.W2L2Overlay1:
                    return @"Art\W2L2\W2L2Overlay1";
                case ImageType.W2L2Overlay2:
                    return @"Art\W2L2\W2L2Overlay2";
                case ImageType.W2L2Overlay3:
                    return @"Art\W2L2\W2L2Overlay3";
                case ImageType.W2L2Overlay4:
                    return @"Art\W2L2\W2L2Overlay4";
                case ImageType.W2L2Overlay5:
                    return @"Art\W2L2\W2L2Overlay5";
                case ImageType.W2L2Piece1:
                    return @"Art\W2L2\W2L2Piece1";
                case ImageType.W2L2Piece2:
                    return @"Art\W2L2\W2L2Piece2";
                case ImageType.W2L2Piece3:
                    return @"Art\W2L2\W2L2Piece3";
                case ImageType.W2L2Piece4:
                    return @"Art\W2L2\W2L2Piece4";
                case ImageType.W2L2Arch:
                    return @"Art\W2L2\arch";
                case ImageType.W2L2Planter:
                    return @"Art\W2L2\planter";

                case ImageType.W2L3Background1:
                    return @"Art\W2L3\W2L3Background1";
                case ImageType.W2L3Background2:
                    return @"Art\W2L3\W2L3Background2";
                case ImageType.W2L3Background3:
                    return @"Art\W2L3\W2L3Background3";
                case ImageType.W2L3Background4:
                    return @"Art\W2L3\W2L3Background4";

                case ImageType.W2L3Overlay1:
                    return @"Art\W2L3\W2L3Overlay1";
                case ImageType.W2L3Overlay2:
                    return @"Art\W2L3\W2L3Overlay2";
                case ImageType.W2L3Overlay3:
                    return @"Art\W2L3\W2L3Overlay3";
                case ImageType.W2L3Overlay4:
                    return @"Art\W2L3\W2L3Overlay4";
                case ImageType.W2L3Overlay5:
                    return @"Art\W2L3\W2L3Overlay5";
                case ImageType.W2L3Overlay6:
                    return @"Art\W2L3\W2L3Overlay6";
                case ImageType.W2L3Overlay7:
                    return @"Art\W2L3\W2L3Overlay7";
                case ImageType.W2L3Overlay8:
                    return @"Art\W2L3\W2L3Overlay8";
                case ImageType.W2L3Overlay9:
                    return @"Art\W2L3\W2L3Overlay9";
                case ImageType.W2L3Piece1:
                    return @"Art\W2L3\W2L3Piece1";
                case ImageType.W2L3Piece2:
                    return @"Art\W2L3\W2L3Piece2";
                case ImageType.W2L3Piece3:
                    return @"Art\W2L3\W2L3Piece3";
                case ImageType.W2L3Piece4:
                    return @"Art\W2L3\W2L3Piece4";
                case ImageType.W2L3Piece5:
                    return @"Art\W2L3\W2L3Piece5";
                case ImageType.W2L3Piece6:
                    return @"Art\W2L3\W2L3Piece6";
                case ImageType.W2L3Piece7:
                    return @"Art\W2L3\W2L3Piece7";
                case ImageType.W2L3Piece8:
                    return @"Art\W2L3\W2L3Piece8";
                case ImageType.W2L3Piece9:
                    return @"Art\W2L3\W2L3Piece9";
                case ImageType.W2L3Piece10:
                    return @"Art\W2L3\W2L3Piece10";
                case ImageType.W2L3Piece11:
                    return @"Art\W2L3\W2L3Piece11";
                case ImageType.W2L3Piece12:
                    return @"Art\W2L3\W2L3Piece12";
                case ImageType.W2L3Piece13:
                    return @"Art\W2L3\W2L3Piece13";
                case ImageType.W2L3Piece14:
                    return @"Art\W2L3\W2L3Piece14";
                case ImageType.W2L3Piece15:
                    return @"Art\W2L3\W2L3Piece15";

                case ImageType.W2L4Background1:
                    return @"Art\W2L4\W2L4Background1";
                case ImageType.W2L4Background2:
                    return @"Art\W2L4\W2L4Background2";
                case ImageType.W2L4Background3:
                    return @"Art\W2L4\W2L4Background3";
                case ImageType.W2L4Background4:
                    return @"Art\W2L4\W2L4Background4";

                case ImageType.W2L4Overlay1:
                    return @"Art\W2L4\W2L4Overlay1";
                case ImageType.W2L4Overlay2:
                    return @"Art\W2L4\W2L4Overlay2";
                case ImageType.W2L4Overlay3:
                    return @"Art\W2L4\W2L4Overlay3";
                case ImageType.W2L4Overlay4:
                    return @"Art\W2L4\W2L4Overlay4";
                case ImageType.W2L4Overlay5:
                    return @"Art\W2L4\W2L4Overlay5";
                case ImageType.W2L4Overlay6:
                    return @"Art\W2L4\W2L4Overlay6";
                case ImageType.W2L4Overlay7:
                    return @"Art\W2L4\W2L4Overlay7";
                case ImageType.W2L4Piece1:
                    return @"Art\W2L4\W2L4Piece1";
                case ImageType.W2L4Piece2:
                    return @"Art\W2L4\W2L4Piece2";
                case ImageType.W2L4Piece3:
                    return @"Art\W2L4\W2L4Piece3";
                case ImageType.W2L4Piece4:
                    return @"Art\W2L4\W2L4Piece4";
                case ImageType.W2L4Piece5:
                    return @"Art\W2L4\W2L4Piece5";
                case ImageType.W2L4Piece6:
                    return @"Art\W2L4\W2L4Piece6";
                case ImageType.W2L4Piece7:
                    return @"Art\W2L4\W2L4Piece7";
                case ImageType.W2L4Piece8:
                    return @"Art\W2L4\W2L4Piece8";
                case ImageType.W2L4Piece9:
                    return @"Art\W2L4\W2L4Piece9";
                case ImageType.W2L4Piece10:
                    return @"Art\W2L4\W2L4Piece10";
                case ImageType.W2L4Piece11:
                    return @"Art\W2L4\W2L4Piece11";

                // Lettered suffixes (3A to 3D, 7A to 7D, 9A to 9E) are separate assets, each its
                // own ImageType with its own slot.
                case ImageType.W2L5Overlay1:
                    return @"Art\W2L5\W2L5Overlay1";
                case ImageType.W2L5Overlay2:
                    return @"Art\W2L5\W2L5Overlay2";
                case ImageType.W2L5Overlay3A:
                    return @"Art\W2L5\W2L5Overlay3A";
                case ImageType.W2L5Overlay3B:
                    return @"Art\W2L5\W2L5Overlay3B";
                case ImageType.W2L5Overlay3C:
                    return @"Art\W2L5\W2L5Overlay3C";
                case ImageType.W2L5Overlay3D:
                    return @"Art\W2L5\W2L5Overlay3D";
                case ImageType.W2L5Overlay4:
                    return @"Art\W2L5\W2L5Overlay4";
                case ImageType.W2L5Overlay5:
                    return @"Art\W2L5\W2L5Overlay5";
                case ImageType.W2L5Overlay6:
                    return @"Art\W2L5\W2L5Overlay6";
                case ImageType.W2L5Overlay7A:
                    return @"Art\W2L5\W2L5Overlay7A";
                case ImageType.W2L5Overlay7B:
                    return @"Art\W2L5\W2L5Overlay7B";
                case ImageType.W2L5Overlay7C:
                    return @"Art\W2L5\W2L5Overlay7C";
                case ImageType.W2L5Overlay7D:
                    return @"Art\W2L5\W2L5Overlay7D";
                case ImageType.W2L5Overlay8:
                    return @"Art\W2L5\W2L5Overlay8";
                case ImageType.W2L5Overlay9A:
                    return @"Art\W2L5\W2L5Overlay9A";
                case ImageType.W2L5Overlay9B:
                    return @"Art\W2L5\W2L5Overlay9B";
                case ImageType.W2L5Overlay9C:
                    return @"Art\W2L5\W2L5Overlay9C";
                case ImageType.W2L5Overlay9D:
                    return @"Art\W2L5\W2L5Overlay9D";
                case ImageType.W2L5Overlay9E:
                    return @"Art\W2L5\W2L5Overlay9E";
                case ImageType.W2L5Overlay10:
                    return @"Art\W2L5\W2L5Overlay10";
                case ImageType.W2L5Overlay11:
                    return @"Art\W2L5\W2L5Overlay11";
                case ImageType.W2L5Overlay12:
                    return @"Art\W2L5\W2L5Overlay12";
                case ImageType.W2L5Overlay13:
                    return @"Art\W2L5\W2L5Overlay13";
                case ImageType.W2L5Overlay14:
                    return @"Art\W2L5\W2L5Overlay14";
                case ImageType.W2L5Overlay15:
                    return @"Art\W2L5\W2L5Overlay15";
                case ImageType.W2L5Overlay16:
                    return @"Art\W2L5\W2L5Overlay16";
                case ImageType.W2L5Overlay17:
                    return @"Art\W2L5\W2L5Overlay17";

                case ImageType.W2L5Piece1:
                    return @"Art\W2L5\W2L5Piece1";
                case ImageType.W2L5Piece2:
                    return @"Art\W2L5\W2L5Piece2";
                case ImageType.W2L5Piece3:
                    return @"Art\W2L5\W2L5Piece3";
                case ImageType.W2L5Piece4:
                    return @"Art\W2L5\W2L5Piece4";
                case ImageType.W2L5Piece5:
                    return @"Art\W2L5\W2L5Piece5";
                case ImageType.W2L5Piece6:
                    return @"Art\W2L5\W2L5Piece6";
                case ImageType.W2L5Piece7:
                    return @"Art\W2L5\W2L5Piece7";
                case ImageType.W2L5Piece8:
                    return @"Art\W2L5\W2L5Piece8";
                case ImageType.W2L5Piece9:
                    return @"Art\W2L5\W2L5Piece9";
                case ImageType.W2L5Piece10:
                    return @"Art\W2L5\W2L5Piece10";
                case ImageType.W2L5Piece11:
                    return @"Art\W2L5\W2L5Piece11";
                case ImageType.W2L5Piece12:
                    return @"Art\W2L5\W2L5Piece12";
                case ImageType.W2L5Piece13:
                    return @"Art\W2L5\W2L5Piece13";
                case ImageType.W2L5Piece15:
                    return @"Art\W2L5\W2L5Piece15";
                case ImageType.W2L5Piece16:
                    return @"Art\W2L5\W2L5Piece16";
                case ImageType.W2L5Piece17:
                    return @"Art\W2L5\W2L5Piece17";
                case ImageType.W2L5Piece18:
                    return @"Art\W2L5\W2L5Piece18";
                case ImageType.W2L5Piece19:
                    return @"Art\W2L5\W2L5Piece19";
                case ImageType.W2L5Piece20:
                    return @"Art\W2L5\W2L5Piece20";
                case ImageType.W2L5Piece21:
                    return @"Art\W2L5\W2L5Piece21";
                case ImageType.W2L5Piece22:
                    return @"Art\W2L5\W2L5Piece22";
                case ImageType.W2L5Piece23:
                    return @"Art\W2L5\W2L5Piece23";
                case ImageType.W2L5Piece25:
                    return @"Art\W2L5\W2L5Piece25";
                case ImageType.W2L5Piece26:
                    return @"Art\W2L5\W2L5Piece26";
                case ImageType.W2L5Piece27:
                    return @"Art\W2L5\W2L5Piece27";
                case ImageType.W2L5Piece28:
                    return @"Art\W2L5\W2L5Piece28";
                case ImageType.W2L5Piece29:
                    return @"Art\W2L5\W2L5Piece29";
                case ImageType.W2L5Piece30:
                    return @"Art\W2L5\W2L5Piece30";
                case ImageType.W2L5Piece31:
                    return @"Art\W2L5\W2L5Piece31";
                case ImageType.W2L5Piece32:
                    return @"Art\W2L5\W2L5Piece32";
                case ImageType.W2L5Piece33:
                    return @"Art\W2L5\W2L5Piece33";
                case ImageType.W2L5Piece34:
                    return @"Art\W2L5\W2L5Piece34";
                case ImageType.W2L5Piece35:
                    return @"Art\W2L5\W2L5Piece35";
                case ImageType.W2L5Background1:
                    return @"Art\W2L5\W2L5Background1";
                case ImageType.W2L5Background2:
                    return @"Art\W2L5\W2L5Background2";
                case ImageType.W2L5Background3:
                    return @"Art\W2L5\W2L5Background3";
                case ImageType.W2L5Background4:
                    return @"Art\W2L5\W2L5Background4";

                case ImageType.W2L6Overlay1:
                    return @"Art\W2L6\W2L6Overlay1";
                case ImageType.W2L6Overlay2:
                    return @"Art\W2L6\W2L6Overlay2";
                case ImageType.W2L6Overlay3:
                    return @"Art\W2L6\W2L6Overlay3";
                case ImageType.W2L6Overlay4:
                    return @"Art\W2L6\W2L6Overlay4";
                case ImageType.W2L6Overlay5:
                    return @"Art\W2L6\W2L6Overlay5";
                case ImageType.W2L6Background1:
                    return @"Art\W2L6\W2L6Background1";
                case ImageType.W2L6Background2:
                    return @"Art\W2L6\W2L6Background2";
                case ImageType.W2L6Piece1:
                    return @"Art\W2L6\W2L6Piece1";
                case ImageType.W2L6Piece2:
                    return @"Art\W2L6\W2L6Piece2";
                case ImageType.W2L6Piece3:
                    return @"Art\W2L6\W2L6Piece3";
                case ImageType.W2L6Piece4:
                    return @"Art\W2L6\W2L6Piece4";
                case ImageType.W2L6Piece5:
                    return @"Art\W2L6\W2L6Piece5";
                case ImageType.W2L6Piece6:
                    return @"Art\W2L6\W2L6Piece6";
                case ImageType.W2L6Piece7:
                    return @"Art\W2L6\W2L6Piece7";
                case ImageType.W2L6Piece8:
                    return @"Art\W2L6\W2L6Piece8";
                case ImageType.W2L6Piece9:
                    return @"Art\W2L6\W2L6Piece9";
                case ImageType.W2L6Piece10:
                    return @"Art\W2L6\W2L6Piece10";
                case ImageType.W2L6Piece11:
                    return @"Art\W2L6\W2L6Piece11";
                case ImageType.W2L6Piece12:
                    return @"Art\W2L6\W2L6Piece12";
                // Clock hand textures live in the W2L6 folder. Their origins are the doubled
                // vectors set in Load, so AddOrigin leaves them alone.
                case ImageType.ClockHourHand:
                    return @"Art\W2L6\clockHourHand";
                case ImageType.ClockMinuteHand:
                    return @"Art\W2L6\clockMinuteHand";

                case ImageType.W2L7Background1:
                    return @"Art\W2L7\W2L7Background1";
                case ImageType.W2L7Background2:
                    return @"Art\W2L7\W2L7Background2";
                case ImageType.W2L7Background3:
                    return @"Art\W2L7\W2L7Background3";
                case ImageType.W2L7Blue:
                    return @"Art\W2L7\W2L7Blue";

                case ImageType.W2L9Overlay1:
                    return @"Art\W2L9\W2L9Overlay1";
                case ImageType.W2L9Overlay2:
                    return @"Art\W2L9\W2L9Overlay2";
                case ImageType.W2L9Overlay3:
                    return @"Art\W2L9\W2L9Overlay3";
                case ImageType.W2L9Overlay4:
                    return @"Art\W2L9\W2L9Overlay4";
                case ImageType.W2L9Overlay5:
                    return @"Art\W2L9\W2L9Overlay5";
                case ImageType.W2L9Overlay6:
                    return @"Art\W2L9\W2L9Overlay6";
                case ImageType.W2L9Overlay7:
                    return @"Art\W2L9\W2L9Overlay7";
                case ImageType.W2L9Overlay8:
                    return @"Art\W2L9\W2L9Overlay8";
                case ImageType.W2L9Overlay9:
                    return @"Art\W2L9\W2L9Overlay9";
                case ImageType.W2L9Overlay10:
                    return @"Art\W2L9\W2L9Overlay10";
                case ImageType.W2L9Overlay11:
                    return @"Art\W2L9\W2L9Overlay11";
                case ImageType.W2L9Overlay12:
                    return @"Art\W2L9\W2L9Overlay12";
                case ImageType.W2L9Overlay13:
                    return @"Art\W2L9\W2L9Overlay13";
                case ImageType.W2L9Background1:
                    return @"Art\W2L9\W2L9Background1";
                case ImageType.W2L9Background2:
                    return @"Art\W2L9\W2L9Background2";
                case ImageType.W2L9PillarABackground1:
                    return @"Art\W2L9\W2L9PillarABackground1";
                case ImageType.W2L9PillarABackground2:
                    return @"Art\W2L9\W2L9PillarABackground2";
                case ImageType.W2L9PillarBBackground1:
                    return @"Art\W2L9\W2L9PillarBBackground1";
                case ImageType.W2L9PillarBBackground2:
                    return @"Art\W2L9\W2L9PillarBBackground2";
                case ImageType.W2L9PillarBBackground3:
                    return @"Art\W2L9\W2L9PillarBBackground3";
                case ImageType.W2L9PillarCBackground1:
                    return @"Art\W2L9\W2L9PillarCBackground1";
                case ImageType.W2L9PillarCBackground2:
                    return @"Art\W2L9\W2L9PillarCBackground2";

                case ImageType.W4LCBlue:
                    return @"Art\W4LC\W4LCBlue";
                case ImageType.W4LCOverlay1:
                    return @"Art\W4LC\W4LCOverlay1";
                case ImageType.W4LCOverlay1b:
                    return @"Art\W4LC\W4LCOverlay1b";
                case ImageType.W4LCOverlay1c:
                    return @"Art\W4LC\W4LCOverlay1c";
                case ImageType.W4LCOverlay1d:
                    return @"Art\W4LC\W4LCOverlay1d";
                case ImageType.W4LCOverlay1e:
                    return @"Art\W4LC\W4LCOverlay1e";
                case ImageType.W4LCOverlay1f:
                    return @"Art\W4LC\W4LCOverlay1f";
                case ImageType.W4LCOverlay1g:
                    return @"Art\W4LC\W4LCOverlay1g";
                case ImageType.W4LCOverlay1h:
                    return @"Art\W4LC\W4LCOverlay1h";
                case ImageType.W4LCOverlay1i:
                    return @"Art\W4LC\W4LCOverlay1i";
                case ImageType.W4LCOverlay2:
                    return @"Art\W4LC\W4LCOverlay2";
                case ImageType.W4LCBackground1:
                    return @"Art\W4LC\W4LCBackground1";
                case ImageType.W4LCBackground1b:
                    return @"Art\W4LC\W4LCBackground1b";
                case ImageType.W4LCBackground1c:
                    return @"Art\W4LC\W4LCBackground1c";
                case ImageType.W4LCBackground2:
                    return @"Art\W4LC\W4LCBackground2";

                // World 3 and World 5 sets. W5L1Background1Cut maps to a file with an underscore
                // suffix rather than a separate numbered name.
                case ImageType.W3L1Background1:
                    return @"Art\W3L1\W3L1Background1";
                case ImageType.W3L1Background2:
                    return @"Art\W3L1\W3L1Background2";
                case ImageType.W3L1Blue:
                    return @"Art\W3L1\W3L1Blue";
                case ImageType.W3L1Overlay1:
                    return @"Art\W3L1\W3L1Overlay1";
                case ImageType.W3L1Overlay2:
                    return @"Art\W3L1\W3L1Overlay2";
                case ImageType.W3L1Overlay3:
                    return @"Art\W3L1\W3L1Overlay3";
                case ImageType.W3L1Overlay4:
                    return @"Art\W3L1\W3L1Overlay4";
                case ImageType.W3L1Overlay5:
                    return @"Art\W3L1\W3L1Overlay5";
                case ImageType.W3L1Overlay6:
                    return @"Art\W3L1\W3L1Overlay6";

                case ImageType.W5L1Background1:
                    return @"Art\W5L1\W5L1Background1";
                case ImageType.W5L1Background1Cut:
                    return @"Art\W5L1\W5L1Background1_cut";
                case ImageType.W5L1Overlay1:
                    return @"Art\W5L1\W5L1Overlay1";
                case ImageType.W5L1Background2:
                    return @"Art\W5L1\W5L1Background2";
                case ImageType.W5L1Overlay2:
                    return @"Art\W5L1\W5L1Overlay2";
                case ImageType.W5L1Background3:
                    return @"Art\W5L1\W5L1Background3";

                case ImageType.W4L6GlobalForeground1:
                    return @"Art\W4L6\W4L6GlobalForeground1";
                case ImageType.W4L6GlobalForeground2:
                    return @"Art\W4L6\W4L6GlobalForeground2";
                case ImageType.W4L6GlobalForeground3:
                    return @"Art\W4L6\W4L6GlobalForeground3";
                case ImageType.W4L6GlobalForeground4:
                    return @"Art\W4L6\W4L6GlobalForeground4";
                case ImageType.W4L6GlobalForeground5:
                    return @"Art\W4L6\W4L6GlobalForeground5";
                case ImageType.W4L6GlobalForeground5b:
                    return @"Art\W4L6\W4L6GlobalForeground5b";
                case ImageType.W4L6GlobalForeground6:
                    return @"Art\W4L6\W4L6GlobalForeground6";
                case ImageType.W4L6GlobalForeground7:
                    return @"Art\W4L6\W4L6GlobalForeground7";
                case ImageType.W4L6GlobalForeground8:
                    return @"Art\W4L6\W4L6GlobalForeground8";
                case ImageType.W4L6GlobalForeground9:
                    return @"Art\W4L6\W4L6GlobalForeground9";
                case ImageType.W4L6GlobalBackground:
                    return @"Art\W4L6\W4L6GlobalBackground";
                case ImageType.W4L6MiddleBackground:
                    return @"Art\W4L6\W4L6MiddleBackground";
                case ImageType.W4L6MiddleBackground2:
                    return @"Art\W4L6\W4L6MiddleBackground2";
                case ImageType.W4L6MiddleForeground:
                    return @"Art\W4L6\W4L6MiddleForeground";
                case ImageType.W4L6CircleBackground:
                    return @"Art\W4L6\W4L6CircleBackground";
                case ImageType.W4L6CircleBackground2:
                    return @"Art\W4L6\W4L6CircleBackground2";
                case ImageType.W4L6Blue:
                    return @"Art\W4L6\W4L6Blue";

                case ImageType.W4L7Blue:
                    return @"Art\W4L7\W4L7Blue";
                case ImageType.W4L7Background1:
                    return @"Art\W4L7\W4L7Background1";
                case ImageType.W4L7Background2:
                    return @"Art\W4L7\W4L7Background2";
                case ImageType.W4L7Background3:
                    return @"Art\W4L7\W4L7Background3";
                case ImageType.W4L7Background4:
                    return @"Art\W4L7\W4L7Background4";
                case ImageType.W4L7Overlay1:
                    return @"Art\W4L7\W4L7Overlay1";
                case ImageType.W4L7Overlay2:
                    return @"Art\W4L7\W4L7Overlay2";
                case ImageType.W4L7Overlay3:
                    return @"Art\W4L7\W4L7Overlay3";
                case ImageType.W4L7Overlay4:
                    return @"Art\W4L7\W4L7Overlay4";

                // The W4LA overlays have hand-set origins in Load. The backgrounds and blue layer
                // here have none, so they are centred by AddOrigin.
                case ImageType.W4LABackground1:
                    return @"Art\W4LA\W4LABackground1";
                case ImageType.W4LABackground2:
                    return @"Art\W4LA\W4LABackground2";
                case ImageType.W4LAOverlay1:
                    return @"Art\W4LA\W4LAOverlay1";
                case ImageType.W4LAOverlay2:
                    return @"Art\W4LA\W4LAOverlay2";
                case ImageType.W4LABlue:
                    return @"Art\W4LA\W4LABlue";

                case ImageType.W4LDBlue:
                    return @"Art\W4LD\W4LDBlue";
                case ImageType.W4LDBackground1:
                    return @"Art\W4LD\W4LDBackground1";
                case ImageType.W4LDBackground2:
                    return @"Art\W4LD\W4LDBackground2";
                case ImageType.W4LDBackground3:
                    return @"Art\W4LD\W4LDBackground3";
                case ImageType.W4LDBackground4:
                    return @"Art\W4LD\W4LDBackground4";
                case ImageType.W4LDBackground5:
                    return @"Art\W4LD\W4LDBackground5";
                case ImageType.W4LDBackground5b:
                    return @"Art\W4LD\W4LDBackground5b";
                case ImageType.W4LDBackground6:
                    return @"Art\W4LD\W4LDBackground6";
                case ImageType.W4LDBackground6b:
                    return @"Art\W4LD\W4LDBackground6b";
                case ImageType.W4LDBackground6c:
                    return @"Art\W4LD\W4LDBackground6c";
                case ImageType.W4LDBackground6d:
                    return @"Art\W4LD\W4LDBackground6d";
                case ImageType.W4LDBackground7:
                    return @"Art\W4LD\W4LDBackground7";
                case ImageType.W4LDBackground7b:
                    return @"Art\W4LD\W4LDBackground7b";
                case ImageType.W4LDBackground7c:
                    return @"Art\W4LD\W4LDBackground7c";
                case ImageType.W4LDBackground8:
                    return @"Art\W4LD\W4LDBackground8";
                case ImageType.W4LDBackground8b:
                    return @"Art\W4LD\W4LDBackground8b";
                case ImageType.W4LDBackground9:
                    return @"Art\W4LD\W4LDBackground9";
                case ImageType.W4LDBackground9b:
                    return @"Art\W4LD\W4LDBackground9b";
                case ImageType.W4LDOverlay1:
                    return @"Art\W4LD\W4LDOverlay1";
                case ImageType.W4LDOverlay2:
                    return @"Art\W4LD\W4LDOverlay2";
                case ImageType.W4LDOverlay3:
                    return @"Art\W4LD\W4LDOverlay3";
                case ImageType.W4LDOverlay4:
                    return @"Art\W4LD\W4LDOverlay4";
                case ImageType.W4LDOverlay5:
                    return @"Art\W4LD\W4LDOverlay5";
                case ImageType.W4LDOverlay5b:
                    return @"Art\W4LD\W4LDOverlay5b";
                case ImageType.W4LDOverlay6:
                    return @"Art\W4LD\W4LDOverlay6";
                case ImageType.W4LDOverlay6b:
                    return @"Art\W4LD\W4LDOverlay6b";
                case ImageType.W4LDOverlay6c:
                    return @"Art\W4LD\W4LDOverlay6c";
                case ImageType.W4LDOverlay7:
                    return @"Art\W4LD\W4LDOverlay7";
                case ImageType.W4LDOverlay7b:
                    return @"Art\W4LD\W4LDOverlay7b";
                case ImageType.W4LDOverlay8:
                    return @"Art\W4LD\W4LDOverlay8";
                case ImageType.W4LDOverlay8b:
                    return @"Art\W4LD\W4LDOverlay8b";
                case ImageType.W4LDOverlay9:
                    return @"Art\W4LD\W4LDOverlay9";
                case ImageType.W4LDOverlay9b:
                    return @"Art\W4LD\W4LDOverlay9b";
                case ImageType.W4LDBlockCollide:
                    return @"Art\W4Ld\W4LDBlock";
                case ImageType.W4LDBlockShadow:
                    return @"Art\W4Ld\W4LDBlockShadow";
                case ImageType.W4LDBlockShadow2:
                    return @"Art\W4Ld\W4LDBlockShadow2";
                case ImageType.W4LDBlockCollideMask:
                    return @"Art\W4Ld\W4LDBlockMask";
                case ImageType.W4LDBlockBlue:
                    return @"Art\W4Ld\W4LDBlockBlue";
            }
            // Reached by every ImageType without a case above, including types drawn only from
            // sprite sheets. Callers must treat null as "no single-image asset".
            return null;
        }
        /// <summary>
        /// Eager loader used with any ContentManager the caller supplies. It does not check for the
        /// hub world and does not take the LevelContent lock. Every exception, from a null asset
        /// name, a missing file, or a failure in AddOrigin, is caught and ignored. A failed load
        /// therefore leaves the slot as it was, and the caller gets no signal of the failure.
        /// </summary>
        public static void AddImage(ImageType name, ContentManager contentManager)
        {
            try
            {
                // The enum value doubles as the array index, which is valid for every value below
                // EnumLength.
                int id = (int)name;
                // The previous copy is disposed before the slot is replaced, unless the content
                // manager handed back that same cached texture, so a stale texture is never kept
                // alongside the new one.
                Texture2D loaded = contentManager.Load<Texture2D>(GetImageLocation(name));
                if (SingleImages[id] != null && !SingleImages[id].IsDisposed && SingleImages[id] != loaded)
                {
                    SingleImages[id].Dispose();
                }
                SingleImages[id] = loaded;
                // Runs inside the try, so the texture is already stored even if the origin step
                // throws. In that case the origin stays at the sentinel and GetOrigin returns
                // Vector2.Zero.
                AddOrigin(name);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Lazy loader that Get calls when a plain image slot is empty or disposed. It returns true
        /// only when a texture was loaded into the slot and its origin was filled in. The asset
        /// always comes from GameWorld.LevelContent, never from the ContentManager used by
        /// AddImage.
        /// </summary>
        public static bool AddLevelImage(ImageType name)
        {
            // While the hub world is loaded, level art is not loaded at all. Get then falls
            // through to Get(ImageType.Blank) and returns null for this image.
            if (HubContentManager.ContainsHubWorld())
            {
                return false;
            }

            // Checked before anything is disposed, so an unmapped type leaves an existing texture
            // in its slot untouched.
            if (GetImageLocation(name) == null)
            {
                return false;
            }
            int id = (int)name;
            try
            {
                // The old texture is disposed before the new load, outside the lock. If disposal
                // throws, the method stops with false and the slot keeps whatever it held.
                if (SingleImages[id] != null && !SingleImages[id].IsDisposed)
                {
                    SingleImages[id].Dispose();
                }
            }
            catch
            {
                return false;
            }

            bool success = true;
            // Serializes loads through GameWorld.LevelContent. Any other code that locks the same
            // object waits until this load finishes, and the frame overload of Get takes the same
            // lock for sprite sheets.
            lock (GameWorld.LevelContent)
            {
                try
                {
                    SingleImages[id] = GameWorld.LevelContent.Load<Texture2D>(GetImageLocation(name));
                }
                catch
                {
                    success = false;
                }
            }

            // After a failed load the slot holds the disposed texture or null. Get's IsDisposed
            // and null checks treat both as missing, so each later Get retries the load.
            if (!success)
            {
                return false;
            }
            // Runs only after a successful store, so Get inside AddOrigin finds the new texture
            // instead of recursing back into this method.
            AddOrigin(name);
            return true;
        }
        /// <summary>
        /// Fills a missing origin with the texture centre, for example a 200 by 100 texture gets
        /// (100, 50) and a 75 by 31 texture gets (37.5, 15.5). The size comes from Get, so for an
        /// ImageType that has sprite frames this is the centre of the whole sheet, not of one
        /// frame. Get must return a texture here, or the Width access throws.
        /// </summary>
        public static void AddOrigin(ImageType name)
        {
            // Origins set in Load, or by an earlier call, are kept. This is why the hand-tuned
            // values survive every reload of the texture.
            if (!Origins[(int)name].Equals(nullVector2Identifier))
            {
                return;
            }
            Origins[(int)name] = new Vector2(Get(name).Width / 2f, Get(name).Height / 2f);
        }

        /// <summary>
        /// Resolves a texture in this order: the sprite sheet behind frame 0, then a live
        /// SingleImages entry, then a lazy AddLevelImage load followed by a fresh lookup. Every
        /// failure path ends in Get(ImageType.Blank), so null is the "no texture" result and
        /// callers must handle it.
        /// </summary>
        public static Texture2D Get(ImageType imageType)
        {
            // Blank deliberately maps to no texture, which also ends the fallback recursion below.
            if (imageType == ImageType.Blank)
            {
                return null;
            }
            int id = (int)imageType;
            // For sprite types the returned texture is the whole sheet. Callers that draw it need
            // GetClipRectangle for the matching frame.
            if (Sprites[id] != null)
            {
                Texture2D sample = Get(imageType, 0);
                // A null sheet, for example in the hub with the sheet not loaded, falls through to
                // the single-image slot instead of giving up at once.
                if (sample != null)
                {
                    return sample;
                }
            }
            if (SingleImages[id] != null && !SingleImages[id].IsDisposed)
            {
                return SingleImages[id];
            }
            // Recursion happens only after a successful load, and the second pass then finds the
            // stored texture, so it goes one level deep. If the sprite path still yields null on
            // that pass, the new single-image slot is returned instead.
            if (AddLevelImage(imageType))
            {
                return Get(imageType);
            }
            return Get(ImageType.Blank);
        }
        /// <summary>
        /// No bounds or zero check is made here, so the modulo callers rely on Load having set
        /// every entry to at least 1.
        /// </summary>
        public static int GetFrames(ImageType imageType)
        {
            return NumberOfAnimationFrames[(int)imageType];
        }
        /// <summary>
        /// Returns the whole sprite-sheet texture that holds the given frame, loading non-shared
        /// sheets on first use outside the hub. The frame's source rectangle comes separately from
        /// GetClipRectangle.
        /// </summary>
        public static Texture2D Get(ImageType imageType, int frame)
        {
            if (imageType == ImageType.Blank)
            {
                return null;
            }
            int id = (int)imageType;
            // Plain images ignore the frame. The mutual recursion with Get(ImageType) ends because
            // that method only calls back here when Sprites[id] is non-null.
            if (Sprites[id] == null)
            {
                return Get(imageType);
            }
            // Wraps animation counters into range, for example frame 7 of a 3-frame animation
            // becomes 1. C# % keeps the sign, so a negative frame stays negative and the array
            // access below throws, which means frame must be non-negative.
            frame = frame % GetFrames(imageType);
            SpriteSheetIdentifier spriteSheet = Sprites[id][frame].SpriteSheet;
            int spriteSheetId = (int)spriteSheet;
            // Shared sheets (null info) and non-shared sheets already marked loaded skip straight
            // to the return. Only a non-shared sheet that is not yet loaded goes through the
            // loading logic.
            if (NonSharedInfo[spriteSheetId] != null && !NonSharedInfo[spriteSheetId].HasLoaded)
            {
                // Inside the hub no load is attempted, and HasLoaded stays false so the load is
                // retried once the hub is gone. A sheet still held and not disposed is returned
                // anyway. A missing or disposed one yields null.
                if (HubContentManager.ContainsHubWorld())
                {
                    if (SpriteSheetImages[spriteSheetId] == null || SpriteSheetImages[spriteSheetId].IsDisposed)
                    {
                        return Get(ImageType.Blank);
                    }
                }
                else
                {
                    bool success = true;

                    // Same lock as AddLevelImage, so sheet loads and image loads through
                    // LevelContent never overlap.
                    lock (GameWorld.LevelContent)
                    {
                        try
                        {
                            SpriteSheetImages[spriteSheetId] = GameWorld.LevelContent.Load<Texture2D>(NonSharedInfo[spriteSheetId].FilePath);
                        }
                        catch
                        {
                            success = false;
                        }
                    }
                    // On failure the flag stays false and the next call retries. This call still
                    // returns whatever the slot holds, which may be null or an older texture.
                    if (success)
                    {
                        NonSharedInfo[spriteSheetId].HasLoaded = true;
                    }
                }
            }
            // For shared sheets no null or disposed check is made here, so a shared sheet is
            // returned as it stands.
            return SpriteSheetImages[spriteSheetId];
        }
        /// <summary>
        /// Frame 0 overload, used for single images and for the first frame of animations.
        /// </summary>
        public static Rectangle? GetClipRectangle(ImageType imageType)
        {
            return GetClipRectangle(imageType, 0);
        }

        /// <summary>
        /// Returns null for plain images, which SpriteBatch.Draw interprets as the whole texture.
        /// The modulo runs before the null check, so even a plain image needs a non-zero frame
        /// count.
        /// </summary>
        public static Rectangle? GetClipRectangle(ImageType imageType, int frame)
        {
            frame = frame % GetFrames(imageType);
            if (Sprites[(int)imageType] != null)
            {
                return Sprites[(int)imageType][frame].Rectangle;
            }
            return null;
        }

        /// <summary>
        /// Frame 0 overload of GetOrigin.
        /// </summary>
        public static Vector2 GetOrigin(ImageType imageType)
        {
            return GetOrigin(imageType, 0);
        }

        /// <summary>
        /// Adds the frame's offset to the per-type origin, for example an origin of (50, 50) with a
        /// frame offset of (3, -2) gives (53, 48). Frames of one animation can therefore shift
        /// their pivot while sharing one base origin.
        /// </summary>
        public static Vector2 GetOrigin(ImageType imageType, int frame)
        {
            frame = frame % GetFrames(imageType);
            Vector2 spriteOriginOffset = Vector2.Zero;
            int id = (int)imageType;
            if (Sprites[id] != null)
            {
                spriteOriginOffset = Sprites[id][frame].OriginOfffset;
            }
            // If the origin was never set, for example because the texture never loaded, the
            // result is Vector2.Zero. In that case the frame offset is dropped rather than
            // returned on its own.
            if (!Origins[id].Equals(nullVector2Identifier))
            {
                return Origins[id] + spriteOriginOffset;
            }

            return Vector2.Zero;
        }
        /// <summary>
        /// Only gath the X part, this only gets the origin on the x axis as flipped
        /// </summary>
        public static Vector2 GetOriginFlipped(ImageType imageType, int frame)
        {
            // Same wrapping as GetOrigin, so the same non-negative frame rule applies.
            frame = frame % GetFrames(imageType);
            Vector2 origin = Vector2.Zero;
            int id = (int)imageType;
            // Unlike GetOrigin, an unset origin counts as zero here and the frame offset is still
            // applied.
            if (!Origins[id].Equals(nullVector2Identifier))
            {
                origin = Origins[id];
            }
            // Only sprite frames are mirrored. For a plain image the stored origin comes back
            // unchanged, or Vector2.Zero if unset.
            if (Sprites[id] != null)
            {
                // The two lines together give X equal to the frame width minus (origin.X plus
                // offset.X), which mirrors the pivot across the frame, while Y keeps origin.Y plus
                // offset.Y. For example, with width 40, offset.X 4 and origin.X 10, rightOrigin is
                // 6 and the new X is 10 + 4 + 12 = 26.
                float rightOrigin = Sprites[id][frame].Rectangle.Width / 2f - Sprites[id][frame].OriginOfffset.X - origin.X;
                origin = new Vector2(origin.X + Sprites[id][frame].OriginOfffset.X + rightOrigin * 2f, origin.Y + Sprites[id][frame].OriginOfffset.Y);
            }

            return origin;
        }

    }
}
