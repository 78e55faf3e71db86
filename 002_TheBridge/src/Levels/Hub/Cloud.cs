/*
 * Drives one background cloud that is either idle (ready) or drifting horizontally across a fixed
 * band. Go launches an idle cloud with a start point, speed, image and scale. Update moves it each
 * frame, reverses direction while time is backtracked, and marks it idle again once it leaves the
 * band. Draw places it relative to a camera and switches to a coloured image while the player is
 * on the bridge.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Rendering;

namespace TheBridge.Levels.Hub;

internal class Cloud
{
	private readonly float layerDepth;
	private ImageType image;
	/// <summary>
	/// CloudCollection also sets this directly when it restores a rewound cloud.
	/// </summary>
	public bool isReady;
	public Vector2 position;
	private float scale;
	private float speed;

	/// <summary>
	/// Starts idle and parked far off-screen; layerDepth stays fixed for the cloud's life and also
	/// picks its tint and vertical shift in Draw.
	/// </summary>
	public Cloud(float layerDepth)
	{
		this.layerDepth = layerDepth;
		position = new Vector2(-1e+08f, -1e+08f);
		isReady = true;
		speed = 0f;
	}

	public void Go(Vector2 initial, float speed, int imageIndex, float scale)
	{
		// Calls on a moving cloud are ignored, so an active flight cannot be restarted.
		if (!IsReady())
		{
			return;
		}

		isReady = false;
		this.speed = speed;
		position = new Vector2(initial.X, initial.Y);
		this.scale = scale;
		// Indexes 0 to 5 map to their own image; any other value, negatives included, falls
		// through to Cloud6.
		switch (imageIndex)
		{
			case 0:
				image = ImageType.Cloud0;
				return;
			case 1:
				image = ImageType.Cloud1;
				return;
			case 2:
				image = ImageType.Cloud2;
				return;
			case 3:
				image = ImageType.Cloud3;
				return;
			case 4:
				image = ImageType.Cloud4;
				return;
			case 5:
				image = ImageType.Cloud5;
				return;
		}
		image = ImageType.Cloud6;
	}

	public bool IsReady()
	{
		return isReady;
	}

	public void Update()
	{
		if (IsReady())
		{
			return;
		}
		// The step scales with the backtracker's speed and flips sign while it is active, so a
		// rewind moves clouds back to the left.
		position.X += speed * Clock.TimeBacktracker.GetBacktrackSpeed() * (Clock.TimeBacktracker.IsActive() ? -1 : 1);
		// Passing 3420 on the right or -1500 on the left frees the cloud; spawns start at exactly
		// -1500, which is not below the limit.
		if (position.X > 3420f || position.X < -1500f)
		{
			isReady = true;
		}
	}

	public ImageType GetCloudImage()
	{
		// Each image swaps to its Color variant while the player is on the bridge, checked on
		// every call.
		switch (image)
		{
			case ImageType.Cloud0:
				if (!HubWorld.IsPlayerOnTheBridge())
				{
					return ImageType.Cloud0;
				}
				return ImageType.Cloud0Color;
			case ImageType.Cloud1:
				if (!HubWorld.IsPlayerOnTheBridge())
				{
					return ImageType.Cloud1;
				}
				return ImageType.Cloud1Color;
			case ImageType.Cloud2:
				if (!HubWorld.IsPlayerOnTheBridge())
				{
					return ImageType.Cloud2;
				}
				return ImageType.Cloud2Color;
			case ImageType.Cloud3:
				if (!HubWorld.IsPlayerOnTheBridge())
				{
					return ImageType.Cloud3;
				}
				return ImageType.Cloud3Color;
			case ImageType.Cloud4:
				if (!HubWorld.IsPlayerOnTheBridge())
				{
					return ImageType.Cloud4;
				}
				return ImageType.Cloud4Color;
			case ImageType.Cloud5:
				if (!HubWorld.IsPlayerOnTheBridge())
				{
					return ImageType.Cloud5;
				}
				return ImageType.Cloud5Color;
			default:
				if (!HubWorld.IsPlayerOnTheBridge())
				{
					return ImageType.Cloud6;
				}
				return ImageType.Cloud6Color;
		}
	}

	public void Draw(Vector2 cameraCenter, float drawOffsetX, float drawOffsetY, float scale, Vector2 literalOffset)
	{
		if (IsReady())
		{
			return;
		}
		Vector2 destination = cameraCenter;
		destination.X += (drawOffsetX + position.X) * scale;
		// Shallow layers (depth under 0.0013) get no vertical shift and 75% white. Deeper layers
		// add 50 / scale before multiplying by scale, which puts them a net 50 units lower at any
		// scale, and use 50% white.
		destination.Y += (drawOffsetY + position.Y + (layerDepth < 0.0013f ? 0f : 50f / scale)) * scale;
		ImageType cloudImage = GetCloudImage();
		// Final size is the cloud's own scale times the view scale.
		TheBridge.Rendering.Drawer.Draw(TextureStatic.Get(cloudImage), destination + literalOffset, 
			TextureStatic.GetClipRectangle(cloudImage, 0), (layerDepth < 0.0013f) ? Color.White * 0.75f : Color.White * 0.5f, 
			0f, TextureStatic.GetOrigin(cloudImage, 0), this.scale * scale, SpriteEffects.None, layerDepth);
	}
}
