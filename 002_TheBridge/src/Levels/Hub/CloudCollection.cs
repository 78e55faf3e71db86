/*
 * Runs a fixed pool of seven clouds. It seeds four across the sky on the first Update, then
 * launches one idle cloud at the left edge whenever the backtrack clock passes a randomly spaced
 * spawn time. A cloud that exits to the right is recorded on a stack with its time and last
 * position before reuse, so a rewind can put it back to drift in reverse. Draw passes the camera
 * values to every cloud.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TheBridge.Clock;

namespace TheBridge.Levels.Hub;

internal class CloudCollection
{
	private readonly Cloud[] clouds;
	private readonly Random random;
	private bool hasMadeInitialClouds;
	private long nextCloudTime;
	private Stack<LongIntV2> cloudTimeAndIndexBacktrackStack;

	public CloudCollection()
	{
		clouds = new Cloud[7];
		for (int i = 0; i < clouds.Length; i++)
		{
			// Depth grows with index, and even indexes get an extra 0.0015, so clouds 0, 2, 4 and
			// 6 fall in Cloud.Draw's deeper, fainter band.
			clouds[i] = new Cloud(0.0001f * (i + 1) + (i % 2 == 0 ? 0.0015f : 0f));
		}
		random = new Random();
		nextCloudTime = GameClock.BacktrackNow;
		hasMadeInitialClouds = false;
		cloudTimeAndIndexBacktrackStack = new Stack<LongIntV2>();
	}

	public void Update()
	{
		if (!hasMadeInitialClouds)
		{
			hasMadeInitialClouds = true;
			// Seeds clouds 0 to 3 at x = -600, 300, 1200 and 2100, with scale from 1.75 up to 2.25
			// and y from -375 up to -275. The factor 3420 / (3420 - x) raises the base speed; the
			// cloud at 2100 moves about 2.59 times faster.
			for (int i = 0; i < 4; i++)
			{
				float yOffset = (float)random.NextDouble() * 100f - 375f;
				float scale = 2f * (1f + 0.25f * (float)random.NextDouble() - 0.125f);
				float xOffset = -1500 + (i + 1) * 900;
				clouds[i].Go(new Vector2(xOffset, yOffset), 3420f / (3420f - xOffset) * (20f + scale * 40f) / 120f, i, scale);
			}
		}
		// During a rewind, once the clock drops below a recorded relaunch time, that cloud is
		// restored where it left on the right and set moving, so it drifts back left. Only one
		// entry is restored per call.
		if (TimeBacktracker.IsActive() && cloudTimeAndIndexBacktrackStack.Count > 0 
			&& GameClock.BacktrackNow < cloudTimeAndIndexBacktrackStack.Peek().Item1)
		{
			LongIntV2 entry = cloudTimeAndIndexBacktrackStack.Pop();
			clouds[entry.Item2].position = entry.Item3;
			clouds[entry.Item2].isReady = false;
		}
		for (int i = 0; i < clouds.Length; i++)
		{
			clouds[i].Update();
		}
		// No spawning during a rewind or before nextCloudTime.
		if (TimeBacktracker.IsActive() || nextCloudTime > GameClock.BacktrackNow)
		{
			return;
		}
		for (int i = 0; i < clouds.Length; i++)
		{
			if (!clouds[i].IsReady())
			{
				continue;
			}
			// Only clouds that left on the right are recorded; clouds freed on the left, or never
			// launched and still parked far left, are not.
			if (clouds[i].position.X > 3420f)
			{
				cloudTimeAndIndexBacktrackStack.Push(new LongIntV2(GameClock.BacktrackNow, i, clouds[i].position));
			}
			float cloudY = (float)random.NextDouble() * 100f - 375f;
			float cloudScale = 2f * (1f + 0.25f * (float)random.NextDouble() - 0.125f);
			// Each cloud keeps the image matching its index. Only the first idle cloud launches,
			// and the next spawn comes 71,400,000 up to just under 271,400,000 clock units later.
			clouds[i].Go(new Vector2(-1500f, cloudY), (20f + cloudScale * 40f) / 120f, i, cloudScale);
			nextCloudTime = GameClock.BacktrackNow + (long)((35700000 + random.Next(100000000)) * 2f);
			break;
		}
	}

	public void Draw(Vector2 cameraCenter, float drawOffsetX, float drawOffsetY, float scale, Vector2 literalOffset)
	{
		for (int i = 0; i < clouds.Length; i++)
		{
			clouds[i].Draw(cameraCenter, drawOffsetX, drawOffsetY, scale, literalOffset);
		}
	}

	/// <summary>
	/// Stack entry: Item1 is the clock time of the relaunch, Item2 the cloud index, and Item3 the
	/// cloud's position when recorded.
	/// </summary>
	private class LongIntV2
	{
		public long Item1;
		public int Item2;
		public Vector2 Item3;

		public LongIntV2(long item1, int item2, Vector2 item3)
		{
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
		}
	}
}
