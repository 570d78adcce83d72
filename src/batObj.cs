/*
 * Models a player bat that moves at a radius and angle around the origin, and keeps three upgrade
 * stats (power, length, speed) whose values also set its color. Each status stat holds an integer
 * from its minimum up to 10 and feeds an animate value of stat/10. That value sets the bat's
 * movement step sizes, its drawn length and its RGB color. The constructor, update and the setters
 * write two shapes into a shared VertexBuffer: a target outline at vertices 0-4 and the bat itself
 * at vertices 5-8. Save and load alternate between two stat files, and one-byte counters in two
 * check files decide which file is newer.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace ralvevan
{
	public class batObj
	{
		/// <summary>
		/// Fixed part of the drawn length; setLength adds the stat-derived amount to it.
		/// </summary>
		private const float batBaseLength = 8f;
		public const float batHeight = 2f;
		
		/// <summary>
		/// Kept equal to batDrawLength by setLength; radiusSq is derived from it.
		/// </summary>
		public float batCurrLength;
		private float batDrawLength;
		
		private const float powerup_factor = 10f;
		
		public animate power;
		public animate length;
		public animate speed;
		public status pow;
		public status len;
		public status spd;
		
		private const float angular_speed_factor = 240f;
		private const float rotation_speed_factor = 100f;
		public animate anglePos;
		public animate distance;
		public animate rotation;
		public Vector2 tarPos;
		public Vector2 pos;
		public Vector2 momentum;
		public float rot_mom;
		public Vector2 normalToCen;
		public Vector2 normalToSide;
		public float lengthToCen = 20;
		public float lengthToSide = 20;
		public float radiusSq;
		
		public int[] collected;
		
		/// <summary>
		/// Integer stat clamped to the range [min, 10]; min can be raised so a stat never drops
		/// below an earned floor.
		/// </summary>
		public class status
		{
			public int stat, min;
			public status(int v)
			{
				stat = v;
				min = 0;
				checkBounds();
			}
			
			public void setStat(int v, int m)
			{
				stat = v;
				min = m;
				checkBounds();
			}
			
			/// <summary>
			/// Sets both the value and the floor to m, so the stat sits at its new minimum.
			/// </summary>
			public void setStat(int m)
			{
				setStat(m, m);
			}
			
			public void setMin(int m)
			{
				min = m;
				checkBounds();
			}
			
			/// <summary>
			/// Clamps stat into [min, 10] and returns false when clamping was needed, e.g. stat 12
			/// becomes 10 and the call returns false.
			/// </summary>
			public bool checkBounds()
			{
				if(stat > 10)
				{
					stat = 10;
					return false;
				}
				else if(stat < min)
				{
					stat = min;
					return false;
				}
				else
					return true;
			}
			
			/// <summary>
			/// Returns the clamp result only for positive increments; a decrease always reports
			/// true even if it hit the floor. Example: stat 9 plus 2 becomes 10 and returns false.
			/// </summary>
			public bool increase(int i)
			{
				stat += i;
				bool a = checkBounds();
				if(i > 0) return a;
				else return true;
			}
		}
	
		/// <summary>
		/// Countdown of update calls during which the bat is frozen; static, so it is shared by
		/// every bat.
		/// </summary>
		private static int stopped = 0;
		public static bool colorChanged = false;
		public static bool tuto;
		
		/// <summary>
		/// Each stat s maps to an animate value s/10, and the derived factor is value*10+1. For
		/// example, speed 5 gives 0.5 and then 6.
		/// </summary>
		public batObj(int p, int l, int s, Vector2 pos, VertexBuffer shapes)
		{
			pow = new status(p);
			len = new status(l);
			spd = new status(s);
			power = new animate(pow.stat/powerup_factor, pow.stat/powerup_factor, 0.01f, -1f, 0f, 1f);
			length = new animate(len.stat/powerup_factor, len.stat/powerup_factor, 0.01f, -1f, 0f, 1f);
			speed = new animate(spd.stat/powerup_factor, spd.stat/powerup_factor, 0.01f, -1f, 0f, 1f);
			tarPos = pos;
			float dis = tarPos.Length();
			distance = new animate(dis, dis, speed.val * powerup_factor + 1, -1f, 120f, 200f);
			tarPos = tarPos.Normalize();
			float angle = FMath.Atan2(tarPos.Y, tarPos.X);
			// Angular step grows with the square of the speed factor. Speed 5 gives 36/240*PI,
			// which is 0.15*PI radians.
			anglePos = new animate(angle, angle, (speed.val * powerup_factor + 1) * (speed.val * powerup_factor + 1) / angular_speed_factor * FMath.PI, FMath.PI*2, 0f, FMath.PI*2);
			float rad = FMath.Atan2(tarPos.Y, tarPos.X);
			rotation = new animate(rad, rad, (speed.val * powerup_factor + 1) * (speed.val * powerup_factor + 1) / angular_speed_factor * FMath.PI, FMath.PI, 0f, FMath.PI);
			// Length stat 3 gives setLength(4), so the drawn length is 12 and radiusSq is 12*12+4
			// = 148.
			setLength(length.val * powerup_factor + 1);
			radiusSq = batCurrLength * batCurrLength + 4;
			setTargetBuffer(shapes);
			setPosBuffer(shapes);
			setColorBuffer(shapes);
			collected = new int[3];
			tuto = false;
			// checkSave must run before load because it chooses which stat file load reads; tuto
			// is set only when no check counter was positive.
			if(checkSave())
			{
				if(load())
					soundObj.setHP(AppMain.headphones > 0);
			}
			else
			{
				tuto = true;
			}
		}
		
		/// <summary>
		/// Places the bat at angle PI, distance 144 and rotation PI/2 with targets 0, 120 and 0, so
		/// it animates back into its start position.
		/// </summary>
		public void reset(VertexBuffer shapes)
		{
			tarPos = new Vector2(1f, 0f);
			distance.val = 144;
			distance.setTarget(120f);
			anglePos.val = FMath.PI;
			anglePos.setTarget(0f);
			rotation.val = FMath.PI/2f;
			rotation.setTarget(0f);
			setTargetBuffer(shapes);
			setPosBuffer(shapes);
			setColorBuffer(shapes);
		}
		
		public void setLength(float l)
		{
			batDrawLength = batBaseLength + l;
			batCurrLength = batDrawLength;
		}
		
		/// <summary>
		/// Advances all animations one frame and rewrites changed vertices. It returns true when
		/// the color was rewritten this frame.
		/// </summary>
		public bool update(VertexBuffer buffer)
		{
			bool flip = false;
					
			// Cleared every frame, so momentum and rot_mom are non-zero only in a frame where the
			// bat actually moved or turned.
			momentum = new Vector2(0,0);
			rot_mom = 0f;
			bool ds = false, dd = false, dl = false, da = false, dr = false;
			// A change in speed rescales the steps of all three movement animations with the same
			// formulas as the constructor.
			if(speed.doStep())
			{
				anglePos.setStep((speed.val * powerup_factor + 1) * (speed.val * powerup_factor + 1) / angular_speed_factor * FMath.PI);
				rotation.setStep((speed.val * powerup_factor + 1) * (speed.val * powerup_factor + 1) / angular_speed_factor * FMath.PI);
				distance.setStep(speed.val * powerup_factor + 1);
				ds = true;
			}
			bool dp = power.doStep();
			if(length.doStep())
			{
				setLength(length.val * powerup_factor + 1);
				radiusSq = batCurrLength * batCurrLength + 4;
				dl = true;
			}
			if(dp || dl || ds)
			{
				setColorBuffer(buffer);
				flip = true;
			}
			// While frozen, movement animations are not stepped, so the bat holds still and the
			// target outline flickers with random colors. On the last frozen frame a sound plays
			// and the outline gets its fixed color back.
			if(stopped>0)
			{
				stopped--;
				if(stopped == 0)
				{
					// Volume is the distance to the target divided by 200 and capped at 1; pitch
					// rises with the speed stat, e.g. stat 2 gives 0.55.
					float vol = pos.Distance( new Vector2(FMath.Cos(anglePos.target), FMath.Sin(anglePos.target)) *distance.target )/200f;
					if(vol > 1) vol = 1;
					soundObj.stereo(11, pos, vol, .25f + .15f*spd.stat);
					buffer.SetVertices(1, AppMain.makeColor(0,0,1,1,5), 0, 0, 5);
				}
				else
					buffer.SetVertices(1, AppMain.randomColor(0f, 1f, 1f, 1f, 5, AppMain.rnd), 0, 0, 5);
				return flip;
			}
			if(anglePos.doStep())
				da = true;
			if(distance.doStep())
				dd = true;
			if(rotation.doStep())
			{
				dr = true;
				// Records this frame's angular step so other code can read how fast the bat
				// turned.
				rot_mom = rotation.step;
			}
			// Length changes also need the position buffer rewritten, because the rectangle's size
			// comes from batDrawLength.
			if(da || dd || dr || dl)
			{
				setPosBuffer(buffer);
			}
			return flip;
		}
		
		/// <summary>
		/// Sets color targets only; the stats themselves are unchanged, and update animates the
		/// visible values.
		/// </summary>
		public void setColor(float r, float g, float b)
		{
			power.setTarget(r);
			length.setTarget(g);
			speed.setTarget(b);
		}
		
		public void stop()
		{
			stopped = 30;
		}
		
		/// <summary>
		/// color selects a stat: 0 is power, 1 is length, 2 is speed. When a positive increase
		/// overflows past 10, the stat is already clamped to 10 and the point goes to AppMain's
		/// reserve instead of the animation target.
		/// </summary>
		public void powerUp(int color, int i)
		{
			switch(color)
			{
				case 0:
					if(pow.increase(i))
						power.setTarget(pow.stat/powerup_factor);
					else
						AppMain.increaseReserve(color);
					break;
				case 1:
					if(len.increase(i))
					{
						length.setTarget(len.stat/powerup_factor);
						// Length stat 3, for example, passes 162 and 127 as the new distance
						// bounds.
						distance.setMaxMin(144f + 6f*len.stat, 130f-len.stat);
					}
					else
						AppMain.increaseReserve(color);
					break;
				case 2:
					if(spd.increase(i))
					{
						speed.setTarget(spd.stat/powerup_factor);
					}
					else
						AppMain.increaseReserve(color);
					break;
			}
			AppMain.showAllStrength();
		}
		
		/// <summary>
		/// Moves the target to newPos (direction and radius) and cancels any freeze, resetting the
		/// outline color right away.
		/// </summary>
		public void setTargetPos(Vector2 newPos, VertexBuffer buffer)
		{
			float vol = pos.Distance(newPos)/200f;
			if(vol > 1) vol = 1;
			soundObj.stereo(11, pos, vol, .25f + .15f*spd.stat);
			tarPos = newPos;
			distance.setTarget(tarPos.Length());
			tarPos = tarPos.Normalize();
			anglePos.setTarget(FMath.Atan2(tarPos.Y, tarPos.X));
			rotation.setTarget(FMath.Atan2(tarPos.Y, tarPos.X));
			if(stopped>0)
			{
				stopped = 0;
				buffer.SetVertices(1, AppMain.makeColor(0,0,1,1,5), 0, 0, 5);
			}
			setTargetBuffer(buffer);
		}
		
		/// <summary>
		/// Snaps every animation to its target, so the bat appears at the outer distance at this
		/// angle with no transition.
		/// </summary>
		public void setBatPos(float angle, VertexBuffer buffer)
		{
			distance.setTarget(distance.max);
			tarPos = new Vector2(FMath.Cos(angle), FMath.Sin(angle));
			anglePos.setTarget(angle);
			rotation.setTarget(angle);
			setTargetBuffer(buffer);
			distance.val = distance.target;
			anglePos.val = anglePos.target;
			rotation.val = rotation.target;
			setPosBuffer(buffer);
		}
		
		/// <summary>
		/// Changes only the angle and rotation targets; the distance target keeps its value.
		/// </summary>
		public void setTargetAngularPos(Vector2 pos, VertexBuffer buffer)
		{
			tarPos = pos;
			tarPos = tarPos.Normalize();
			anglePos.setTarget(FMath.Atan2(tarPos.Y, tarPos.X));
			rotation.setTarget(FMath.Atan2(tarPos.Y, tarPos.X));
			setTargetBuffer(buffer);
		}
		
		/// <summary>
		/// Converts the polar state to a position. Momentum is the frame's displacement projected
		/// onto the bat's facing normal, kept in magnitude only.
		/// </summary>
		private void setPosBuffer(VertexBuffer buffer)
		{
			Vector2 old = pos;
			pos = new Vector2(FMath.Cos(anglePos.val), FMath.Sin(anglePos.val)) * distance.val;
			soundObj.move(11, pos);
			momentum = pos - old;
			normalToCen = new Vector2(FMath.Cos(rotation.val), FMath.Sin(rotation.val));
			momentum = normalToCen * FMath.Abs(momentum.Dot(normalToCen));
			// Flips the normal so it points toward the origin, whatever side the rotation angle
			// faces.
			if(normalToCen.Dot(pos) > 0)
				normalToCen *= -1;
			normalToSide = new Vector2(normalToCen.Y, -normalToCen.X);
			// Bat rectangle goes to vertices 5-8; setTargetBuffer uses the five vertices before it
			// for the slightly larger outline.
			buffer.SetVertices(0, AppMain.makeRect(batHeight, batDrawLength, pos, rotation.val, 4), 5, 0, 4);
		}
		
		private void setColorBuffer(VertexBuffer buffer)
		{
			buffer.SetVertices(1, AppMain.makeColor(power.val, length.val, speed.val, 1f, 4), 5, 0, 4);
			AppMain.setBGColors(power.val, length.val, speed.val);
		}
		
		public void setTargetBuffer(VertexBuffer buffer)
		{
			buffer.SetVertices(0, AppMain.makeRect(batHeight+1f, batDrawLength+1f, tarPos * distance.target, rotation.target, 5), 0, 0, 5);
		}
		
		/// <summary>
		/// Entries 0-1 are the two stat files; entries 2-3 hold their one-byte counters, at index
		/// 2+i for file i.
		/// </summary>
		private static readonly string[] SAVE_FILES = new string[]{"/Documents/stats1", "/Documents/stats2", "/Documents/statcheck1", "/Documents/statcheck2"};
		private static byte[] check = new byte[2];
		private static bool saveExists = false;
		
		/// <summary>
		/// Reads each counter into check[i] and selects the file with the larger counter for
		/// loading. A tie, including when neither file exists, selects file 1. The other file
		/// becomes the next save target.
		/// </summary>
		public static bool checkSave()
		{
			for(int i=0; i<2; i++)
			{
				if(System.IO.File.Exists(SAVE_FILES[2+i]))
				{
					using(System.IO.FileStream readStream = System.IO.File.Open(SAVE_FILES[2+i], System.IO.FileMode.Open))
					{
						if(readStream != null)
						{
							readStream.Read(check, i, 1);
							readStream.Close();
							if(check[i]>0) saveExists = true;
						}
						else
							check[i] = 0;
					}
				}
			}
			if(check[0] > check[1])
				loadFile = 0;
			else
				loadFile = 1;
			saveFile = (loadFile+1)%2;
			return saveExists;
		}
		
		private static int saveFile;
		private static int loadFile;
		
		/// <summary>
		/// Writes a 37-byte record: nine int32 values for 3 difficulties by 3 stat minimums at
		/// offset i*12+j*4 (bytes 0-35), then hp in byte 36.
		/// </summary>
		public void save(byte hp)
		{
			byte[] newStats = new byte[37];
			newStats[36] = hp;
			AppMain.baseStats[AppMain.difficulty][0] = pow.min;
			AppMain.baseStats[AppMain.difficulty][1] = len.min;
			AppMain.baseStats[AppMain.difficulty][2] = spd.min;
			for(int i=0; i<3; i++)
			{
				for(int j=0; j<3; j++)
				{
					System.Buffer.BlockCopy(BitConverter.GetBytes(AppMain.baseStats[i][j]), 0, newStats, i*12+j*4, 4);
				}
			}
			using(System.IO.FileStream writeStream = System.IO.File.Open(SAVE_FILES[saveFile], System.IO.FileMode.Create))
			{
				writeStream.SetLength(newStats.Length);
				writeStream.Write(newStats, 0, newStats.Length);
				writeStream.Close();
			}
			// The new file's counter is one more than the loaded one, so checkSave picks it next
			// time. Past 200 it restarts at 1 and the other counter is written as 0, keeping the
			// ordering.
			check[saveFile] = (byte)(check[loadFile]+1);
			if(check[saveFile] > 200)
			{
				check[saveFile] = 1;
				check[loadFile] = 0;
				using(System.IO.FileStream writeStream = System.IO.File.Open(SAVE_FILES[2+loadFile], System.IO.FileMode.Create))
				{
					writeStream.SetLength(1);
					writeStream.Write(check, loadFile, 1);
					writeStream.Close();
				}
			}
			using(System.IO.FileStream writeStream = System.IO.File.Open(SAVE_FILES[2+saveFile], System.IO.FileMode.Create))
			{
				writeStream.SetLength(1);
				writeStream.Write(check, saveFile, 1);
				writeStream.Close();
			}
			// The file just written becomes loadFile and the older one becomes the next save
			// target.
			saveFile = loadFile;
			loadFile = (loadFile + 1) % 2;
		}
		
		/// <summary>
		/// Reads the file chosen by checkSave and expects the 37-byte layout written by save.
		/// </summary>
		public static bool load()
		{
			if(System.IO.File.Exists(SAVE_FILES[loadFile]))
			{
				using(System.IO.FileStream readStream = System.IO.File.Open(SAVE_FILES[loadFile], System.IO.FileMode.Open))
				{
					if(readStream != null)
					{
						long len = readStream.Length;
						byte[] loadedStats = new byte[len];
						int i = readStream.Read(loadedStats, 0, (int)len);
						readStream.Close();
						for(i=0; i<3; i++)
						{
							for(int j=0; j<3; j++)
								AppMain.baseStats[i][j] = BitConverter.ToInt32(loadedStats, i*12+j*4);
						}
						AppMain.headphones = loadedStats[36];
						return true;
					}
				}
			}
			return false;
		}
	}
}
