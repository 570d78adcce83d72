/*
 * Simulates a fixed pool of balls moving inside and around a circular arena of radius 100 centred
 * at the origin, and writes each ball's position and colour into a vertex buffer at four vertices
 * per ball from a given offset. Each frame, update steers every moving ball toward or away from
 * the bat, other balls and nearby blocks, then adjusts its speed. It then calls checkCollision to
 * find and apply the nearest block, bat or wall hit along a guide segment. After that, checkEnd
 * traces a second guide segment past that hit, and the three points become a helper line in the
 * shapes buffer. Block lookups go through the nested collisionData, which walks a hexagonal grid
 * of triangles along three families of parallel lines. The difficulty values, speed constants and
 * the count of balls on field are static and shared across instances; setDifficulty sets the
 * values that scoring, speed and addBall rely on.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Audio;


namespace ralvevan
{
	class ballObj
	{
		/// <summary>
		/// Speeds are built as k*m + b; since m = (h-b)/10, k = 10 gives exactly h. With
		/// setDifficulty(1), h = 1.75 and m = 0.155, so a bat power of 5 gives 5*0.155 + 0.2 =
		/// 0.975 units per frame.
		/// </summary>
		private const float b = 0.2f;
		private static float h = 2.0f;
		private static float m = (h-b)/10f; //difficulty!
		
		
		/// <summary>
		/// Per-ball state. The guide fields describe two segments rebuilt each frame: pos to
		/// collision, dist2coll long, then collision to end along reflected, dist2end long. hitType
		/// and endType use -1 for none, 0 for wall, 1 for bat and 2 to 4 for a block edge family.
		/// </summary>
		public class ballType
		{
			public Vector2 pos, dir;
			public float dist2coll;
			public Vector2 collision;
			public float dist2end, helperReach;
			public Vector2 end, reflected;
			public bool collOutside, endOutside;
			public int hitType, lastHitType, endType;
			public int hitIndex;
			
			/// <summary>
			/// color is the channel index 0, 1 or 2 that setColor lights; col is that channel's
			/// brightness from 160 to 255, and pitch is derived from it.
			/// </summary>
			public int color;
			public byte col;
			public float pitch;
			
			/// <summary>
			/// combo counts block hits since the last bat hit; timer counts down each frame in
			/// update, and combo is cleared whenever it is not positive.
			/// </summary>
			public int combo, allHits;
			public int timer;
			public long score;
			
			/// <summary>
			/// wallhit and wallAndBatHit raise the target speed in update. consWallhit above 5
			/// breaks the wall, and wallAndBatHit above 15 recolours the ball on a bat hit. Block
			/// hits clear consWallhit and wallAndBatHit, and bat hits clear wallhit and
			/// consWallhit.
			/// </summary>
			public int wallhit, consWallhit, wallAndBatHit;
			/// <summary>
			/// Serial taken from the pool's number in addBall; purgeAll passes number minus this,
			/// the count of balls added after it.
			/// </summary>
			public int number;
			
			public float litRange;
			
			
			public bool alive = false;
			/// <summary>
			/// Whether the ball was on the negative side of the bat's centre normal at the last
			/// check; a change from false to true marks a crossing of the bat face between frames.
			/// </summary>
			public bool passed = false;
		}
		
		
		public ballType[] ball;
		
		private int offset;
		private int length;
		
		/// <summary>
		/// o is this pool's first vertex in buffer and l the slot count. Texture coordinates are
		/// written once for all 4*l vertices because they never change, while setPosition and
		/// setColor write positions and colours per ball.
		/// </summary>
		public ballObj(int o, int l, VertexBuffer buffer)
		{
			offset = o;
			length = l;
			ball = new ballType[l];
			
			buffer.SetVertices(1, texcoords(length), offset, 0, 4*length);
			
			for (int i = 0; i < length; i++)
			{
				ball[i] = new ballType();
			}
		}
		
		
		
		
		/// <summary>
		/// Number of alive balls, shared statically. demoBall increments it and purgeBall
		/// decrements it; addBall and setupServe leave it unchanged. update divides guide length
		/// and block speed by it, and scoring multiplies by it.
		/// </summary>
		public static int onfield = 0;
		private static int permcd, inverseDiff, capDiv, Diff;
		public int number;
		private static float sqLitRad;
		/// <summary>
		/// Total guide-line length, shared equally among the balls on field each frame.
		/// </summary>
		private float helperReach = 200f;
		/// <summary>
		/// Index of the ball whose speed the camera follows.
		/// </summary>
		public int ballcam = 0;
		
		
		public void resetNumber()
		{
			number = 0;
		}
		
		public void setHelperReach(int r)
		{
			helperReach = r;
		}
		
		/// <summary>
		/// Worked values: diff 0 gives h 1.5, permcd 1000, inverseDiff 3, capDiv 150 and Diff 1;
		/// diff 2 gives h 2.0, permcd 10, inverseDiff 1, capDiv 50 and Diff 3. permcd divides hit
		/// counts and block scores, so those terms grow with difficulty. inverseDiff scales combo
		/// time and the share of missed score that a new ball receives.
		/// </summary>
		public void setDifficulty(int diff)
		{
			h = 1.5f+diff*0.25f; m = (h-b)/10f; //difficulty!
			
			permcd = 1000;
			inverseDiff = 3-diff;
			capDiv = inverseDiff*50;
			Diff = 1+diff;
			for (int i = 0; i < diff; i++)
				permcd /= 10;
			blockObj.setPaintBase(5 + 5*inverseDiff, 7 + inverseDiff);
		}
		
		/// <summary>
		/// Picks the alive ball with the highest score as the camera ball, with a later index
		/// winning ties because of &gt;=. The scan stops once onfield alive balls have been seen.
		/// The i != ballcam test skips whichever index is ballcam at that moment, so a lone alive
		/// ball that is already ballcam leaves it unchanged.
		/// </summary>
		public void chooseBallcam()
		{
			long score = 0;
			
			int f = 0;
			for (int i = 0; i < length; i++)
			{
				if (ball[i].alive)
				{	
					f++;
					if (i != ballcam && ball[i].score >= score)
					{
						ballcam = i;
						score   = ball[i].score;
					}
					if (f == onfield)
						return;
				}
			}
		}
		
		/// <summary>
		/// Takes the lowest free slot, so at least one slot must be dead on entry. Seeds the score
		/// with a share of the missed pool: with inverseDiff 2 and missedScores 1000, the ball gets
		/// 100 and the pool keeps 900. Pitch maps col 160..255 onto 0.9..1.0.
		/// </summary>
		public int addBall(Random rnd, int c)
		{
			int index = 0;
			while (ball[index].alive) index++;
			ball[index].alive = true;
			ball[index].passed = false;
			ball[index].combo = 0;
			ball[index].allHits = 0;
			ball[index].timer = 0;
			ball[index].wallhit = 0;
			ball[index].consWallhit = 0;
			ball[index].wallAndBatHit = 0;
			ball[index].color = c;
			ball[index].col = (byte)rnd.Next(160, 256);
			ball[index].pitch = 0.9f+(ball[index].col-160)/950f;
			number++;
			ball[index].number = number;
			long percent = displayObj.scoreObj.missedScores/(inverseDiff*5);
			displayObj.scoreObj.missedScores -= percent;
			ball[index].score = percent;
			return index;
		}
		
		/// <summary>
		/// Replaces all balls with one colour-0 ball at radius 95, just inside the wall, at a
		/// random angle. Each direction component is drawn from 0 to 3.9 in steps of 0.1. It
		/// increments onfield itself because addBall does not.
		/// </summary>
		public void demoBall(Random rnd, VertexBuffer buffer, VertexBuffer shapes)
		{
			purgeAll(shapes);
			
			int i = addBall(rnd, 0);
			
			float angle = rnd.Next(0, 360)/360f*FMath.PI*2;
			setPosition(buffer, new Vector2(FMath.Cos(angle), FMath.Sin(angle))*95f, i);
			ball[i].dir = new Vector2(rnd.Next(0, 40)/10f, rnd.Next(0, 40)/10f);
			
			setColor(buffer, ball[i].col, 0, i);
			
			onfield++;
		}
		
		/// <summary>
		/// Either allocates a new ball (i &lt; 0) or re-rolls the brightness of an existing one. It
		/// then parks the ball at radius 105, just outside the wall circle, on the bat's angle, and
		/// the camera follows it. While dir stays zero, update only recolours and lights the ball,
		/// without moving or colliding it.
		/// </summary>
		public int setupServe(int i, int col, Random rnd, VertexBuffer buffer) {
			if (i < 0)
				i = addBall(rnd, col);
			else
				ball[i].col = (byte)rnd.Next(160, 256);
			
			ballcam = i;
			
			setPosition(buffer, new Vector2(FMath.Cos(AppMain.bat.anglePos.val), FMath.Sin(AppMain.bat.anglePos.val))*105f, i);
			soundObj.stereo(7+col, ball[i].pos);
			ball[i].dir = new Vector2(0,0);
			setColor(buffer, ball[i].col, col, i);
			
			return i;
		}
		
		
		/// <summary>
		/// Every ball quad gets the same texture rectangle, u 0.3 to 0.4 and v 0.6 to 0.7, as two
		/// floats per corner and eight per ball.
		/// </summary>
		public static float[] texcoords(int n)
		{
			
			float[] value = new float[n*8];
			
			for (int i = 0; i < n; i++)
			{
				value[i*8 + 0]	= 0.3f;
				value[i*8 + 1]	= 0.6f;
		
				value[i*8 + 2]	= 0.3f;
				value[i*8 + 3]	= 0.7f;
		
				value[i*8 + 4]	= 0.4f;
				value[i*8 + 5]	= 0.6f;
		
				value[i*8 + 6]	= 0.4f;
				value[i*8 + 7]	= 0.7f;
			}
		
		
			return value;
		}
		
		
		
		/// <summary>
		/// Returns the distance along dir from pos to the wall circle of radius 100. Writing the
		/// point as pos + t*dir, C is pos·dir, B is |dir|² and A is the quarter discriminant of B
		/// t² + 2C t + |pos|² - 10000. Inside, the larger root is the exit; outside, the smaller is
		/// the entry. t is scaled by |dir| to become a distance. Example: pos (0,0), dir (2,0),
		/// inside: A = 40000, t = 200/4 = 50, result 100.
		/// </summary>
		public float bumpWall(Vector2 pos, Vector2 dir, bool inside)
		{
			float A, B, C, discriminant;
			C = dir.Dot(pos);
			B = dir.LengthSquared();
			A = C*C - B*(pos.LengthSquared() - 100f*100f);
			
			
			// A near-zero or negative A means the line only grazes or misses the circle. -C/B is
			// then the parameter of closest approach; -1 is returned when it lies beyond one step,
			// and otherwise that value, possibly negative, is scaled and returned.
			if (A < 0.0001f)
			{
				discriminant = -C/B;
				if (discriminant > 1)
					return -1f;
			}
			else
			{
				if (inside)
					discriminant = (-C + FMath.Sqrt(A))/B;
				else
					discriminant = (-C - FMath.Sqrt(A))/B;
			}
			
			
			discriminant *= dir.Length();
			return discriminant;
		}
		
		
		/// <summary>
		/// Accepts s only if it is positive and nearer than the best hit so far, so offering every
		/// candidate in turn leaves the nearest one. It also sets dist2end to what remains of
		/// helperReach after s, which checkEnd uses as the second segment's length. Returns true
		/// when accepted, so the caller can store the matching reflection.
		/// </summary>
		public bool updateBallColl(ballType ball, float s, int hitType, int hitIndex)
		{
			if (s > 0 && s < ball.dist2coll)
			{
					ball.dist2coll = s;
					ball.collision = ball.pos+(ball.dir.Normalize()*s);
					ball.dist2end = ball.helperReach-s;
					ball.hitType = hitType;
					if (hitType == 1) ball.collOutside = true;
					else ball.collOutside = false;
					ball.hitIndex = hitIndex;
					
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Same nearest-wins rule for the second segment. s is measured from collision along
		/// reflected and must be below the current dist2end, so each call can only shorten the
		/// segment.
		/// </summary>
		public bool updateBallEnd(ballType ball, float s, int hitType)
		{ 
			if (s > 0 && s < ball.dist2end)
			{
				ball.endType = hitType;
				if (hitType == 1) ball.endOutside = true;
				else ball.endOutside = false;
				
				ball.dist2end = s;	
				ball.end = ball.collision+(ball.reflected.Normalize()*s);
				
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Stores the mirror of dir about the given surface normal in reflected; reflect later
		/// makes it the new direction.
		/// </summary>
		public void updateBallDir(ballType ball, Vector2 normal, bool check)
		{
			if (check)
				ball.reflected = ball.dir.Reflect(-normal);
			else
				ball.reflected = ball.dir.Reflect(normal);
		}
		
		
		/// <summary>
		/// Finds where the segment from pos to pos+dir first enters a circle; r is a squared
		/// radius, matching the LengthSquared comparisons. If pos is already inside, pos itself is
		/// returned. Otherwise B, A and D are the half-coefficient, |dir|² and quarter
		/// discriminant, and the nearer root must fall in 0..1. The zero vector means no hit, so
		/// callers test LengthSquared() &gt; 0.
		/// </summary>
		public Vector2 LineHitsCircle(Vector2 pos, Vector2 dir, float r, Vector2 center)
		{
			Vector2 Vmc = pos-center;
			if (Vmc.LengthSquared() <= r)
				return pos;
			float D, A, B;
			B = dir.Dot(pos-center);
			A = dir.LengthSquared();
			D = B*B - A*(Vmc.LengthSquared() - r);
			
			if (D < 0)
				return new Vector2();
			else
			{
				
				// A near-zero discriminant is treated as tangent, with the single root -B/A.
				if (D < 0.0001f)
				{
					D = -B/A;
					if (D < 0 || D > 1)
						return new Vector2();
					return pos.Add(D*dir);
				}
				else
				{
					D = (-B - FMath.Sqrt(D))/A;
					if (D < 0 || D > 1)
						return new Vector2();
					return pos.Add(D*dir);
				}
				
			}
		}
		
		/// <summary>
		/// Moves the ball to its collision point and spends the rest of this frame's step along the
		/// new direction. Example: with |dir| 3 and the collision 1 away, pos ends 2 units past the
		/// collision along reflected. If the ball was already at the collision, or the collision
		/// lies beyond the step, a leftover of 1 is used. collision follows the new pos, so
		/// checkEnd traces from there. Volume rises with bat power.
		/// </summary>
		public bool reflect(ballType ball)
		{
			float moved = ball.collision.Distance(ball.pos);
			float leftover = ball.dir.Length()-moved;
			if (moved == 0 || leftover < 0) leftover = 1;
			ball.dir = ball.reflected;
			ball.pos = ball.collision.Add(ball.dir.Normalize()*leftover);
			ball.collision = ball.pos;
			ball.lastHitType = ball.hitType;
			
			soundObj.stereo(ball.color, ball.pos, 0.25f+0.1f*AppMain.bat.pow.stat, ball.pitch);
			return true;
		}
		
		/// <summary>
		/// Acts only when the wall was the nearest hit this frame (hitType 0). Otherwise it returns
		/// false, so update moves the ball freely, which lets it pass through a gap. A wall bounce
		/// takes 20 from the combo timer and raises the wall counters that feed speed and wall
		/// breaking.
		/// </summary>
		public bool doWallCollision(ballType ball, bool inside)
		{
			if (ball.hitType == 0)
			{
				reflect(ball);
				AppMain.wall.impact(ball.color, ball.hitIndex, 5, 1);
				ball.timer -= 20;
				ball.wallhit++;
				ball.consWallhit++;
				ball.wallAndBatHit++;
				return true;
			}
			return false;
		}
		
		
		/// <summary>
		/// Stores (r + 100)² so the lit test needs no square root. Example: r 50 gives 22500, and a
		/// ball at radius 100 gets litRange 1 - 10000/22500 ≈ 0.56.
		/// </summary>
		public static void setSqLitRadius(float r)
		{
			sqLitRad = r+100f;
			sqLitRad *= sqLitRad;
		}
		
		/// <summary>
		/// Finds the nearest hit along a guide segment of helperReach from pos and applies it if it
		/// falls within this frame's step. Candidates are offered in order through updateBallColl,
		/// so the nearest wins and reflected matches it: three block line families, then bat face
		/// and end, then wall. bc is the ball's index and frame is staggered per ball by update.
		/// Returns true when reflect has already moved pos.
		/// </summary>
		public bool checkCollision(ballType ball, VertexBuffer sprites, VertexBuffer shapes, int bc, int frame)
		{
			ball.hitType = -1;
			ball.collOutside = false;
			float ballposLengthSquared = ball.pos.LengthSquared();
			// inside is fixed from pos at entry. It chooses which wall root bumpWall uses and
			// which branch handles scoring and the bat.
			bool inside = ballposLengthSquared < 100f*100f;
			
			if (ballposLengthSquared < sqLitRad) ball.litRange = 1f-ballposLengthSquared/sqLitRad;
			else ball.litRange = 0f;
			
			
			
			
			// The bat is tested against the whole guide segment rather than one step, so the
			// helper line can stop at the bat.
			Vector2 hitPoint = LineHitsCircle(ball.pos, ball.dir.Normalize()*ball.helperReach, AppMain.bat.radiusSq, AppMain.bat.pos);
			float danger2Bat = hitPoint.LengthSquared();
			bool reachBat = danger2Bat > 0f;
			
			
			// Bat-local frame: x runs along normalToSide with half-length batCurrLength, y along
			// normalToCen with half-thickness 2. The previous passed flag is saved before
			// refreshing it, so a face crossing between frames can be detected below.
			collisionData batCollision = new collisionData(ball.pos-AppMain.bat.pos, ball.dir, AppMain.bat.normalToSide, AppMain.bat.normalToCen, AppMain.bat.batCurrLength, 2f);
			bool passedBat = ball.passed;
			ball.passed = batCollision.passed();
			
			
			collisionData cmpBall;
			Vector2 rCnL;
			float lengthToSide, lengthToCen;
			
			float directDist;
			
			
			
			
		
			
			
			
			
			
			
			//Blocks
			
			
			cmpBall = new collisionData(ball.pos, ball.dir, blockObj.axis60, -blockObj.alti60, blockObj.axis, blockObj.alti);
			// On frame phase 0 of every 24 (8 and 16 for the other families), a collidable block
			// containing the ball is turned and recoloured. update passes frame + i so balls do
			// not all do this on the same frame.
			if (frame%24 == 0)
			{
				int index = cmpBall.getPosIndex(AppMain.blockRows, 0);
				
				if (index >= 0 && AppMain.blocks.block[index].collidable)
				{
					AppMain.blocks.turnItem(index, -1);
					AppMain.blocks.setColorBuffer(AppMain.shapes, index, -1f);
				}
			}
			int nextIndex;
			// nextColl returns -2 when the walk across this family's lines is over and -1 for a
			// crossing with no block. The first collidable block found is offered as a hit with
			// hitType 2 plus its edge side, and the walk stops there even if a nearer hit rejects
			// it.
			while ((nextIndex = cmpBall.nextColl(AppMain.blockRows, 0)) > -2)
			{
				if (nextIndex > -1)
				{
					if (AppMain.blocks.block[nextIndex].collidable)
					{
					
						if (updateBallColl(ball, cmpBall.yDistance, 2+cmpBall.side, nextIndex))
						{
							updateBallDir(ball, blockObj.alti60, (cmpBall.fySign < 0));
						}
						break;
					}
				}
			}
			
			
			
			
			cmpBall = new collisionData(ball.pos, ball.dir, blockObj.axis0, blockObj.alti0, blockObj.axis, blockObj.alti);
			if (frame%24 == 8)
			{
				int index = cmpBall.getPosIndex(AppMain.blockRows, 1);
				
				if (index >= 0 && AppMain.blocks.block[index].collidable)
				{
					AppMain.blocks.turnItem(index, -1);
					AppMain.blocks.setColorBuffer(AppMain.shapes, index, -1f);
				}
			}
			while ((nextIndex = cmpBall.nextColl(AppMain.blockRows, 1)) > -2)
			{
				if (nextIndex > -1)
				{
					if (AppMain.blocks.block[nextIndex].collidable)
					{
					
						if (updateBallColl(ball, cmpBall.yDistance, 2+cmpBall.side, nextIndex))
						{
							updateBallDir(ball, blockObj.alti0, (cmpBall.fySign < 0));
						}
						break;
					}
				}
			}
			
			
			
			
			
			cmpBall = new collisionData(ball.pos, ball.dir, -blockObj.axis120, blockObj.alti120, blockObj.axis, blockObj.alti);
			if (frame%24 == 16)
			{
				int index = cmpBall.getPosIndex(AppMain.blockRows, 2);
				
				if (index >= 0 && AppMain.blocks.block[index].collidable)
				{
					AppMain.blocks.turnItem(index, -1);
					AppMain.blocks.setColorBuffer(AppMain.shapes, index, -1f);
				}
			}
			while ((nextIndex = cmpBall.nextColl(AppMain.blockRows, 2)) > -2)
			{
				if (nextIndex > -1)
				{
					if (AppMain.blocks.block[nextIndex].collidable)
					{
					
						if (updateBallColl(ball, cmpBall.yDistance, 2+cmpBall.side, nextIndex))
						{
							updateBallDir(ball, blockObj.alti120, (cmpBall.fySign < 0));
						}
						break;
					}
				}
			}
			
			
			
			//Bat
			if (reachBat)
			{
				AppMain.bat.lengthToSide = batCollision.xPrj;
				AppMain.bat.lengthToCen = batCollision.yPrj;
			
				
				
			
				// Face test: where the ball reaches thickness 2, it must lie within the bat's
				// half-length. hitIndex 0 marks a face hit and 1 an end hit.
				rCnL = (ball.pos.Add(ball.dir.Normalize()*batCollision.yDistance)) - AppMain.bat.pos;
				lengthToSide = FMath.Abs(rCnL.Dot(AppMain.bat.normalToSide));
				
				if (lengthToSide <= AppMain.bat.batCurrLength)
				{
					if (updateBallColl(ball, batCollision.yDistance, 1, 0))
					{
						updateBallDir(ball, AppMain.bat.normalToCen, (batCollision.fySign < 0));
					}				
				}
				
				
				// End test: where the ball reaches the half-length along the side axis, it must
				// lie within thickness 2 of the face line.
				batCollision.calcXdistance();
				
				rCnL = (ball.pos.Add(ball.dir.Normalize()*batCollision.xDistance)) - AppMain.bat.pos;
				lengthToCen = FMath.Abs(rCnL.Dot(AppMain.bat.normalToCen));
			
				if (lengthToCen <= 2.0f)
				{
					if (updateBallColl(ball, batCollision.xDistance, 1, 1))
					{
						updateBallDir(ball, AppMain.bat.normalToSide, (batCollision.fxSign < 0));
					}
				}
			}
				
			
			
			
			// Wall candidate. If the wall is intact at that point, the ball reflects about the
			// radial normal at the collision.
			directDist = bumpWall(ball.pos, ball.dir, inside);
			
			if (directDist >= 0)
			{
				Vector2 wallpoint = ball.pos.Add(directDist*ball.dir.Normalize());
				
				int index;
				if ((index = AppMain.wall.alive(wallpoint)) > -1)
				{
					if (updateBallColl(ball, directDist, 0, index))
					{					
						
						updateBallDir(ball, ball.collision.Normalize(), inside);
					}
				}
				else if (ball.pos == ball.collision)
				{
					// The wall point is a gap, and no nearer hit has moved collision away from
					// pos. If the gap lies within the guide, this ball takes the camera and a
					// spotlight at the gap, and collOutside marks that the guide leaves the arena.
					if (directDist < ball.helperReach)
					{
						ballcam = bc;
						AppMain.center[0][0] = wallpoint.X;
						AppMain.center[0][1] = wallpoint.Y;
						AppMain.spotlite = true;
						AppMain.maxL += 0.2f;
						ball.collOutside = true;
					}
						
					// dist2coll still equals helperReach here, so the second segment gets what
					// remains after the gap, or nothing if the gap lies beyond the guide.
					if (directDist < ball.dist2coll)
					{
						ball.collision = ball.pos.Add(ball.dir.Normalize()*directDist);
						ball.dist2end = ball.dist2coll-directDist; 
					}
					else
					{
						ball.collision = ball.pos.Add(ball.dir.Normalize()*ball.dist2coll);
						ball.dist2end = 0;
					}						
				}
			}
						
			
			
			
			
			
				
			if (inside)
			{
				bgObj.setDot(ball.pos, ball.color, ball.col, AppMain.bg_texture);
				
				
				// A step that would leave the circle is settled by the wall alone. doWallCollision
				// bounces only if the wall was the chosen hit; otherwise its false result lets
				// update move the ball out through the gap.
				if (ball.pos.Add(ball.dir).LengthSquared() >= 100f*100f) return doWallCollision(ball, inside);



				// The nearest hit lies within this step, so it is applied now; every applied hit
				// counts toward allHits.
				if (ball.dist2coll < ball.dir.Length())
				{
					ball.allHits++;
					if (ball.hitType >=2)
					{
						ball.consWallhit = 0;
						ball.wallAndBatHit = 0;
						
						long score = 0;
						if (AppMain.menu == (int)AppMain.ScreenMenu.game)
						{
							// Timer example: inverseDiff 2 and combo 3 add 120 - 15 = 105 frames.
							// percent grows by one for every permcd hits of this ball, and pwr
							// adds it to the bat's power stat.
							ball.combo++;
							ball.timer += 60*inverseDiff-ball.combo*5;
							int percent = ball.allHits/permcd;
							int pwr = AppMain.bat.pow.stat+percent;
							// A block last hit by a ball of another colour scores combo * its
							// lastHitScore * pwr; otherwise the score is combo * pwr. Both add the
							// block's score divided by permcd and are multiplied by the number of
							// balls on field.
							if (ball.color != AppMain.blocks.block[ball.hitIndex].lastHitColor && AppMain.blocks.block[ball.hitIndex].lastHitColor >= 0)
							{
								score = displayObj.scoreObj.safeAdd(0,
									(ball.combo * AppMain.blocks.block[ball.hitIndex].lastHitScore * pwr
									+ AppMain.blocks.block[ball.hitIndex].score/permcd));
								score = displayObj.scoreObj.cappedAdd(0, score*onfield);
								AppMain.display.score.addScore(score,
									ball.color, AppMain.blocks.block[ball.hitIndex].lastHitColor, ball.collision);
							}
							else
							{
								score = displayObj.scoreObj.safeAdd(0,
									(ball.combo * pwr
									+ AppMain.blocks.block[ball.hitIndex].score/permcd));
								score = displayObj.scoreObj.cappedAdd(0, score*onfield);
								AppMain.display.score.addScore(score,
									ball.color, ball.color, ball.collision);
							}
							// The ball's own banked score grows separately, capped through capDiv.
							ball.score = displayObj.scoreObj.cappedAdd(ball.score,
								(percent*ball.combo+ball.combo+pwr), capDiv);
						}
						// Subtracting 2 from hitType gives the edge family 0 to 2.
						AppMain.blocks.paintBlocks(ball.hitIndex, ball.collision, ball.hitType-2, ball.color, score, permcd, ball.combo);
						AppMain.blocks.flash(ball.hitIndex, ball.hitType-2, shapes);
						
						
						
						if (AppMain.menu == (int)AppMain.ScreenMenu.game) AppMain.camera.setMin(0f, true);
						// litReset is clamped to 8, so this write uses index 8 at most; update
						// adds further centres only while litReset is below 10.
						if (AppMain.litReset > 8)
							AppMain.litReset = 8;
						AppMain.center[AppMain.litReset][0] = ball.pos.X;
						AppMain.center[AppMain.litReset][1] = ball.pos.Y;
						AppMain.litReset++;
						AppMain.maxL += 1f;
					}
					return reflect(ball);
				}
			}
			else
			{
				// Outside the arena, the ball always gets the spotlight, and its quad is
				// recoloured through bgObj.setColor each frame.
				AppMain.center[0][0] = ball.pos.X;
				AppMain.center[0][1] = ball.pos.Y;
				AppMain.spotlite = true;
				AppMain.maxL += 0.2f;
				
				sprites.SetVertices(2, bgObj.setColor(ball.color, ball.col), offset + bc*4, 0, 4);
				
				// Crossing test: within the bat's radius, the ball was on the positive side of the
				// face last frame and is on the negative side now. It is pushed back to the
				// positive side at thickness 2 and given an outgoing direction. A spinning bat
				// sends it at top speed 10m + b along momentum plus spin. A moving bat sends it at
				// pow.stat*m + b along its momentum. A still bat mirrors it if it moves against
				// normalToCen.
				if (batCollision.reach(AppMain.bat.radiusSq) && !passedBat && ball.passed)
				{
					batHit(ball, bc, sprites);
					ball.pos += batCollision.toBatInside();
					ball.collision = ball.pos;
					ball.passed = batCollision.passedTBI();
					if (AppMain.bat.rot_mom != 0)
					{
						Vector2 spinFactor = batCollision.spin(AppMain.bat.rot_mom+ball.dir.Length());
						ball.reflected = AppMain.bat.momentum+spinFactor;
						ball.reflected = ball.reflected.Normalize()*(10f*m+b); //difficulty!!
						return reflect(ball);
					}
					else if (AppMain.bat.momentum.X != 0 || AppMain.bat.momentum.Y != 0)
					{
						ball.reflected = AppMain.bat.momentum;
						ball.reflected = ball.reflected.Normalize()*(AppMain.bat.pow.stat*m+b); //difficulty!!
						return reflect(ball);
					}
					else if (AppMain.bat.normalToCen.Dot(ball.dir) < 0)
					{
						updateBallDir(ball, AppMain.bat.normalToCen, false);
						return reflect(ball);
					}
					else if (batCollision.move2wBat(ball.dir)) updateBallDir(ball, AppMain.bat.normalToCen, false);
				}
				// This while runs at most once; it only gives the bat tests early exits through
				// break and return. The first case handles a ball within the bat's length and
				// already within thickness 2 of the face, the same way as a crossing.
				while (reachBat)
				{
					if (batCollision.xPrj < AppMain.bat.batCurrLength)
					{
						if (batCollision.yPrj < 2)
						{
							batHit(ball, bc, sprites);
							ball.pos += batCollision.toBatInside();
							ball.collision = ball.pos;
							ball.passed = batCollision.passedTBI();
							if (AppMain.bat.rot_mom != 0)
							{
								Vector2 spinFactor = batCollision.spin(AppMain.bat.rot_mom+ball.dir.Length());
								ball.reflected = AppMain.bat.momentum+spinFactor;
								ball.reflected = ball.reflected.Normalize()*(10f*m+b); //difficulty!!
								return reflect(ball);
							}
							else if (AppMain.bat.momentum.X != 0 || AppMain.bat.momentum.Y != 0)
							{
								ball.reflected = AppMain.bat.momentum;
								ball.reflected = ball.reflected.Normalize()*(AppMain.bat.pow.stat*m+b); //difficulty!!
								return reflect(ball);
							}
							else if (AppMain.bat.normalToCen.Dot(ball.dir) < 0)
							{
								updateBallDir(ball, AppMain.bat.normalToCen, false);
								return reflect(ball);
							}
							else if (batCollision.move2wBat(ball.dir)) updateBallDir(ball, AppMain.bat.normalToCen, false);
						}
						
						// The next step would come within 2 of the face. If batHit reports that
						// the bat was already the chosen hit, reflected is already set; otherwise
						// the ball is mirrored about the face normal.
						if (batCollision.fyPrj < 2)
						{
							if (!batHit(ball, bc, sprites))
								updateBallDir(ball, AppMain.bat.normalToCen, (batCollision.xSign < 0));
							return reflect(ball);
						}
						
						
						
					}
					else if (batCollision.yPrj < 2)
					{
						// Beside the bat's end but within the face thickness: the ball bounces off
						// the end if its next step reaches within the half-length.
						if (batCollision.fxPrj < AppMain.bat.batCurrLength)
						{
							if (!batHit(ball, bc, sprites))
								updateBallDir(ball, AppMain.bat.normalToSide, (batCollision.fySign < 0));
							return reflect(ball);
						}
					}
					break;
				}
				
				// From outside, a step that reaches the circle bounces off the wall's outer side
				// when the wall was the chosen hit.
				if(ball.pos.Add(ball.dir).LengthSquared() <= 100f*100f) return doWallCollision(ball, inside);
			}
				
				
				
			return false;
		}
		
		
		/// <summary>
		/// Registers bat contact and returns whether the bat was already the chosen hit (hitType
		/// 1), which tells callers whether reflected is already set. Volume is ball speed plus a
		/// fifth of bat momentum, clamped to 0.25..1. In a game, collected items turn into score
		/// before every counter tied to bat contact is cleared.
		/// </summary>
		public bool batHit(ballType ball, int index, VertexBuffer sprites)
		{
			AppMain.bat.stop();
			
			float vol = ball.dir.Length()+AppMain.bat.momentum.Length()/5f;
			if (vol > 1f)
				vol = 1f;
			if (vol < 0.25f)
				vol = 0.25f;
			soundObj.stereo(10, ball.pos, vol,
				2.75f - 0.18f*AppMain.bat.len.stat);
			
			
			ball.wallAndBatHit++;
			// After more than 15 wall and bat contacts without a block hit, each bat hit banks a
			// tenth of the ball's score and moves the ball to the next colour.
			if (ball.wallAndBatHit > 15)
			{
				if (AppMain.menu == (int)AppMain.ScreenMenu.game)
					AppMain.display.score.addScore(ball.score/10, ball.color, (ball.color+1)%3, ball.pos);
				setColor(sprites, ball.col, (ball.color+1)%3, index);
				batObj.colorChanged = true;
			}
			
			if (AppMain.menu == (int)AppMain.ScreenMenu.game)
				if (AppMain.bat.collected[0] + AppMain.bat.collected[1] + AppMain.bat.collected[2] > 0)
				{
					int c = ball.color;
					int d = ball.color;
					// e multiplies the collected counts, with the other two colours weighted by
					// Diff. Example: own 1, next 2, other 0 and Diff 2 give 2 * 5 * 1 = 10. c and
					// d pick display colours from whichever other colours were collected, and a
					// score that caps to 0 is shown as 1.
					float e = AppMain.bat.collected[ball.color]+1;
					e *= AppMain.bat.collected[(ball.color+1)%3]*Diff+1;
					e *= AppMain.bat.collected[(ball.color+2)%3]*Diff+1;
					
					int another = AppMain.bat.collected[(ball.color+1)%3];
					if (another > 0)
						c = (ball.color+1)%3;
					int another2 = AppMain.bat.collected[(ball.color+2)%3];
					if (another2 > 0)
						d = (ball.color+2)%3;
					ball.score = displayObj.scoreObj.cappedAdd(ball.score, (long)((ball.allHits/permcd+ball.combo)*(e)), capDiv);
					long score = displayObj.scoreObj.cappedAdd(0, (long)(ball.score*e*onfield), capDiv);
					if (score == 0)
						score = 1;
					AppMain.display.score.addScore(score, c, d, ball.pos);
				}
			for (int i = 0; i < 3; i++)
				AppMain.bat.collected[i] = 0;
			ball.combo = 0;
			
			
			ball.wallhit = 0;
			ball.consWallhit = 0;
			if (ball.hitType == 1)
				return true;
			else
				return false;
		}
		
		
		
		
		
		
		
		
		
		/// <summary>
		/// Traces the second guide segment from collision along reflected for dist2end. It uses the
		/// same block, bat and wall tests as checkCollision, but through updateBallEnd, and never
		/// changes the ball's motion. update seeds end with Y = 10000 as the marker for no end
		/// found. endOutside records whether the end lies outside the arena.
		/// </summary>
		public void checkEnd(ballType ball)
		{
			ball.endType = -1;
			if (ball.dist2end == 0)
			{
				ball.end = ball.collision;
				return;
			}
			
			
			Vector2 hitPoint = new Vector2();
			bool reachBat;
			// future is true when one reflected step from the collision lands inside the circle
			// (10000 is 100²); it stands in for inside in the wall tests.
			bool future = (ball.collision.Add(ball.reflected)).LengthSquared() < 10000f;
			// After a bat hit the bat is not tested again, so the segment cannot end on the bat it
			// has just left.
			if (ball.hitType != 1)
			{
				hitPoint = LineHitsCircle(ball.collision, ball.reflected.Normalize()*ball.dist2end, AppMain.bat.radiusSq, AppMain.bat.pos);
				reachBat = hitPoint.LengthSquared() > 0f;
				hitPoint -= AppMain.bat.pos;
			}
			else reachBat = false;
			
			
			
			
			
			
			
			
			collisionData cmpBall;
			collisionData batCollision;
			
			
			float  dist, directDist;
			
			
			
		
			
			
			
			
			
			
			//Blocks
			
			
			cmpBall = new collisionData(ball.collision, ball.reflected, blockObj.axis60, -blockObj.alti60, blockObj.axis, blockObj.alti);
			int nextIndex;
			while ((nextIndex = cmpBall.nextColl(AppMain.blockRows, 0)) > -2)
			{
				if (nextIndex > -1)
				{
					if (AppMain.blocks.block[nextIndex].collidable)
					{
						updateBallEnd(ball, cmpBall.yDistance, 2);
						break;
					}
				}
			}
			
			
			
			
			
			cmpBall = new collisionData(ball.collision, ball.reflected, blockObj.axis0, blockObj.alti0, blockObj.axis, blockObj.alti);
			while ((nextIndex = cmpBall.nextColl(AppMain.blockRows, 1)) > -2)
			{
				if (nextIndex > -1)
				{
					if (AppMain.blocks.block[nextIndex].collidable)
					{
						updateBallEnd(ball, cmpBall.yDistance, 2);
						break;
					}
				}
			}
			
			
			
			cmpBall = new collisionData(ball.collision, ball.reflected, -blockObj.axis120, blockObj.alti120, blockObj.axis, blockObj.alti);
			while ((nextIndex = cmpBall.nextColl(AppMain.blockRows, 2)) > -2)
			{
				if (nextIndex > -1)
				{
					if (AppMain.blocks.block[nextIndex].collidable)
					{
						updateBallEnd(ball, cmpBall.yDistance, 2);
						break;
					}
				}
			}
			
			//Bat
			if (reachBat)
			{
				batCollision = new collisionData(ball.collision - AppMain.bat.pos, ball.reflected, AppMain.bat.normalToSide, AppMain.bat.normalToCen, AppMain.bat.batCurrLength, 2f);
				
				dist = FMath.Abs(hitPoint.Dot(AppMain.bat.normalToSide));
				if (dist < AppMain.bat.batCurrLength)
					updateBallEnd(ball, batCollision.yDistance, 1);
				
				batCollision.calcXdistance();
				dist = FMath.Abs(hitPoint.Dot(AppMain.bat.normalToCen));
					
				if (dist < 2f)
					updateBallEnd(ball, batCollision.xDistance, 1);
			}
			
			
			
			
			// For a wall hit or no hit (hitType 0 or -1), the search starts one reflected step
			// further on, so the wall point the segment starts from is not found again. That step
			// length is then added back so the distance counts from collision.
			if (ball.hitType > 0)
				directDist = bumpWall(ball.collision, ball.reflected, future);
			else
			{
				directDist = bumpWall(ball.collision.Add(ball.reflected), ball.reflected, future);
				if (directDist > 0) directDist += ball.reflected.Length();
			}
			if (directDist >= 0)
			{
				Vector2 wallpoint = ball.collision.Add(directDist*ball.reflected.Normalize());
				int index;
				if ((index = AppMain.wall.alive(wallpoint)) > -1)
				{
					updateBallEnd(ball, directDist, 0);
				}
				else
				{
				
					// When the end point is a gap and the first hit was not the wall, the crossing
					// beyond the gap is measured from the gap point with the inside flag flipped.
					// The segment ends there if that wall point is intact.
					if (ball.hitType != 0)
					{
						directDist += bumpWall(wallpoint, ball.reflected, !future);
						Vector2 wallpoint2 = ball.collision.Add(directDist*ball.reflected.Normalize());
						int index2;
						if ((index2 = AppMain.wall.alive(wallpoint2)) > -1)
						{
							updateBallEnd(ball, directDist, 0);
						}
					}
					
				}
			}
			// No test shortened the segment, so it runs its full remaining length.
			if (ball.end.Y == 10000f)
			{
						ball.end = ball.collision+(ball.reflected.Normalize()*ball.dist2end);
					
			}
			
			
			
				// An end on the wall counts as outside after a bat hit, inside after a block hit,
				// and otherwise follows future. Any other end counts as outside beyond a radius of
				// about 100.5, whose square is 10100.
				if (ball.endType == 0)
				{
					if (ball.hitType >=2)
						ball.endOutside = false;
					else if (ball.hitType == 1)
						ball.endOutside = true;
					else
						ball.endOutside = !future;
				}
				else ball.endOutside = ball.end.LengthSquared() > 10100f;
				
		}
		
		
		
		/// <summary>
		/// Returns a pull along the unit vector pull that falls off as 1/(distance*mod). rad
		/// compares two red/blue pairs: for redblue values, equal colour classes give 0 + 0 - 1 =
		/// -1, a push away, and different ones give 1 + 1 - 1 = 1, a pull. Example: rad 1, distance
		/// 50 and mod 5 give a step of 0.004.
		/// </summary>
		public Vector2 attract(Vector2 pull, float distance, float[] redblue1, float[] redblue2, float mod) {
			float rad = FMath.Abs(redblue1[0]-redblue2[0]) + FMath.Abs(redblue1[1]-redblue2[1]) - 1f;
			if (distance == 0) distance = 0.000001f;
			return pull*rad / (distance*mod);
		}
		
		/// <summary>
		/// Colour 2 maps to pure blue (0,1); every other colour, including 1, maps to pure red
		/// (1,0).
		/// </summary>
		public float[] redblue(int c)
		{
			float[] rb = new float[2];
			if (c == 2)
			{
				rb[0] = 0f;
				rb[1] = 1f;
			}
			else
			{
				rb[1] = 0f;
				rb[0] = 1f;
			}
			return rb;
		}
		
		/// <summary>
		/// Frees the slot and zeroes its score and its three helper-line vertices (three floats
		/// each), so no line is drawn. onfield drops by one, so each alive ball must be purged only
		/// once.
		/// </summary>
		public void purgeBall(int i, VertexBuffer shapes)
		{
			ball[i].alive = false;
			ball[i].score = 0L;
			shapes.SetVertices(0,  new float[9], (AppMain.helperOffset+3*i), 0, 3);
			onfield--;
		}
		
		public void purgeAll(VertexBuffer shapes) {
			purgeAll(false, shapes);
		}
		
		/// <summary>
		/// With score set, each alive ball's positive score is credited together with how many
		/// balls were added after it.
		/// </summary>
		public void purgeAll(bool score, VertexBuffer shapes) {
			for (int i = 0; i < length; i++)
				if (ball[i].alive)
				{
					if (score && ball[i].score > 0)
						AppMain.display.score.addScore(ball[i].score, ball[i].color, ball[i].color, ball[i].pos, number-ball[i].number);
					purgeBall(i, shapes);
				}
		}
		
		
		/// <summary>
		/// Advances every alive ball by one frame. A ball beyond 276 on either axis is lost: the
		/// bat loses power, the ball's score goes to the missed pool that addBall shares out, and
		/// the camera ball is chosen again. A ball with zero dir is only recoloured and lit. A
		/// moving ball is steered, sped up or slowed, collided, and then its helper line is
		/// written.
		/// </summary>
		public void update(VertexBuffer buffer, int frame, VertexBuffer shapes)
		{
			for (int i = 0; i < length; i++)
			{
				if (ball[i].alive)
				{
					if (FMath.Abs(ball[i].pos.X) > 276f || FMath.Abs(ball[i].pos.Y) > 276f)
					{
						AppMain.bat.powerUp(ball[i].color, -(1+AppMain.difficulty));
						AppMain.bat.powerUp((ball[i].color+1)%3, -AppMain.difficulty);
						AppMain.bat.powerUp((ball[i].color+2)%3, -AppMain.difficulty);
						soundObj.stereo(3, ball[i].pos);
						displayObj.scoreObj.missedScores += ball[i].score;
						purgeBall(i, shapes);
						chooseBallcam();
					}
					else if (ball[i].dir.X == 0 && ball[i].dir.Y == 0)
					{	
						buffer.SetVertices(2, bgObj.setColor(ball[i].color, ball[i].col), offset+i*4, 0, 4);
						float ballposLengthSquared = ball[i].pos.LengthSquared();
						if (ballposLengthSquared < sqLitRad) ball[i].litRange = 1f-ballposLengthSquared/sqLitRad;
						else ball[i].litRange = 0f;
					}
					else
					{
						
						// Resets the guide for this frame: no collision yet (collision = pos), end
						// marked by Y = 10000 for checkEnd, and the full guide length available to
						// both segments.
						ball[i].collision = ball[i].pos;
						ball[i].end = new Vector2(0f, 10000f);
						ball[i].reflected = ball[i].dir;
						
						
						// Example: a guide of 200 shared by 4 balls gives 50 each; 20 balls would
						// give 10, raised to the floor of 15.
						ball[i].helperReach = helperReach/onfield;
						if (ball[i].helperReach < 15f)
							ball[i].helperReach = 15f;
						ball[i].dist2coll = ball[i].helperReach;
						ball[i].dist2end = ball[i].helperReach;
						
						if (ball[i].timer > 0) ball[i].timer--;
						else ball[i].combo = 0;
						
						// Colour-1 balls are never attracted, and the others only while the bat
						// has power or speed. The bat's pull is added only when it points along
						// the current direction, so it cannot reverse the ball. Pulls from other
						// balls and from blocks are added whatever their direction.
						if (ball[i].color != 1 && AppMain.bat.power.val+AppMain.bat.speed.val > 0f)
						{
							Vector2 vec2bat = AppMain.bat.pos-ball[i].pos;
							float dist = vec2bat.Length();
							vec2bat = vec2bat.Normalize();
							if (dist > 0)
							{
								Vector2 pull = attract(vec2bat, dist, redblue(ball[i].color), new float[2]{AppMain.bat.power.val, AppMain.bat.speed.val}, 2.0f - 0.15f*AppMain.bat.len.stat); //difficulty!!
								if (pull.Dot(ball[i].dir) > 0f)
									ball[i].dir = ball[i].dir + pull;
							}
							
							
						
							for (int j = 0; j < length; j++)
								if (i != j && ball[j].alive && ball[j].color != 1)
								{	
									Vector2 vec2ball = ball[j].pos-ball[i].pos;
									float dist2 = vec2ball.Length();
									vec2ball = vec2ball.Normalize();
									if (dist2 > 0)
										ball[i].dir = ball[i].dir + attract(vec2ball, dist2, redblue(ball[i].color), redblue(ball[j].color), 5);
								}
							float bm = AppMain.blocks.blmag();
							// Each collidable block within reach pulls from its three corners,
							// each corner by its own red and blue values, scaled by blmag.
							for (int j = 0; j < AppMain.blocks.length; j++)
								if (AppMain.blocks.block[j].collidable && AppMain.blocks.reach(j, (int)(ball[i].pos.X), (int)(ball[i].pos.Y)))
								{
									Vector2 vec2blockA = AppMain.blocks.block[j].A.pos-ball[i].pos;
									Vector2 vec2blockB = AppMain.blocks.block[j].B.pos-ball[i].pos;
									Vector2 vec2blockC = AppMain.blocks.block[j].C.pos-ball[i].pos;
									float distA = vec2blockA.Length();
									float distB = vec2blockB.Length();
									float distC = vec2blockC.Length();
									vec2blockA = vec2blockA.Normalize();
									vec2blockB = vec2blockB.Normalize();
									vec2blockC = vec2blockC.Normalize();
									if (distA > 0)
										ball[i].dir = ball[i].dir + attract(vec2blockA, distA, redblue(ball[i].color), new float[2]{AppMain.blocks.block[j].A.color.red.val, AppMain.blocks.block[j].A.color.blue.val}, bm);
									if (distB > 0)
										ball[i].dir = ball[i].dir + attract(vec2blockB, distB, redblue(ball[i].color), new float[2]{AppMain.blocks.block[j].B.color.red.val, AppMain.blocks.block[j].B.color.blue.val}, bm);
									if (distC > 0)
										ball[i].dir = ball[i].dir + attract(vec2blockC, distC, redblue(ball[i].color), new float[2]{AppMain.blocks.block[j].C.color.red.val, AppMain.blocks.block[j].C.color.blue.val}, bm);
								}
							
						}

						
						
						
						
						
						
						
						// Target speed is pow.stat*m + b, plus (10 - pow.stat)*m scaled by block
						// speed per ball, plus m for every 5 - difficulty wall hits and every 5 -
						// difficulty wall-or-bat hits (integer division). The ball closes a
						// quarter of the gap each frame: a target of 1.2 at speed 0.8 gives 0.9.
						float moveFactor = ball[i].dir.Length();
						if (i == ballcam) AppMain.camera.setSpeed(moveFactor);
						float mf = AppMain.bat.pow.stat*m+b+(10-AppMain.bat.pow.stat)*m*AppMain.blocks.speed/onfield;
						mf += ball[i].wallhit/(5-AppMain.difficulty)*m+ball[i].wallAndBatHit/(5-AppMain.difficulty)*m-moveFactor;
						
						if (mf != 0)
							ball[i].dir = ball[i].dir.Normalize()*(moveFactor+mf/4f);
						
						
						// If nothing was hit within the step, the ball moves by dir; otherwise
						// reflect has already moved it and only the quad is updated.
						if (!checkCollision(ball[i], buffer, shapes, i, frame+i))
						{
							setPosition(buffer, ball[i].pos+ball[i].dir, i);
						}
						else
						{
							setPosition(buffer, ball[i].pos, i);
							
							// More than five wall bounces in a row, with no block or bat hit
							// between them, mark the wall as broken. In a game the ball also banks
							// a tenth of its score, and it always moves to the next colour.
							if (ball[i].hitType == 0 && ball[i].consWallhit > 5)
							{
								AppMain.wall.broken = true;
								if (AppMain.menu == (int)AppMain.ScreenMenu.game)
								{
									ball[i].score = displayObj.scoreObj.cappedAdd(ball[i].score, ball[i].score/10, capDiv);
									AppMain.display.score.addScore(ball[i].score/10, ball[i].color, (ball[i].color+1)%3, ball[i].pos);
								}
									
								setColor(buffer, ball[i].col, (ball[i].color+1)%3, i);
								soundObj.stereo(ball[i].color, ball[i].pos);
							}
						}
						
						checkEnd(ball[i]);
						
						// Fraction of the guide that lies past the collision, used as the alpha of
						// the middle vertex so the line fades from 1 at the ball to 0 at the end.
						// Example: dist2coll 30 and dist2end 20 give 0.4.
						float helperdist = 1-FMath.Abs(ball[i].dist2coll/(ball[i].dist2coll+ball[i].dist2end));
						
						shapes.SetVertices(1, new float[]{1f, 1f, 0f, 1f}, (AppMain.helperOffset+3*(i)), 0, 1);
						shapes.SetVertices(1, new float[]{1f, 1f, 0f, helperdist}, (AppMain.helperOffset+3*(i)+1), 0, 1);
						shapes.SetVertices(1, new float[]{1f, 1f, 0f, 0f}, (AppMain.helperOffset+3*(i+1)-1), 0, 1);
						shapes.SetVertices(0, new float[]{ball[i].pos.X, ball[i].pos.Y, 0,
										  ball[i].collision.X, ball[i].collision.Y, 0,
										  ball[i].end.X, ball[i].end.Y, 0}, (AppMain.helperOffset+3*(i)), 0, 3);
						
					}
					
					// A lit ball adds a light centre, but only while litReset is below 10.
					if (ball[i].litRange > 0)
					{
						if (AppMain.litReset < 10)
						{
						AppMain.center[AppMain.litReset][0] = ball[i].pos.X;
						AppMain.center[AppMain.litReset][1] = ball[i].pos.Y;
						AppMain.litReset++;
						}
					}
				}
				
				
				
			
			}
			
			
			
		}
		
		
		
		
		
		
		
		
		
		/// <summary>
		/// Keeps pos and the quad in step; the quad is a 2.1 by 2.1 rectangle from makeRect at pos.
		/// </summary>
		public void setPosition(VertexBuffer buffer, Vector2 pos, int index)
		{
			ball[index].pos = pos;
			buffer.SetVertices(0, AppMain.makeRect(2.1f, 2.1f, ball[index].pos, 0f), offset+index*4, 0, 4);
		}
		
		/// <summary>
		/// Also changes the ball's colour class. Only the channel with index color is lit, at
		/// brightness cl/255: color 1 and cl 204 give (0, 0.8, 0).
		/// </summary>
		public void setColor(VertexBuffer buffer, byte cl, int color, int index) {
			ball[index].color = color;
			float[] rgb = new float[3];
			for (int i = 0; i < 3; i++) {
				if (i == color)
					rgb[i] = cl/255f;
				else
					rgb[i] = 0f;
			}
			buffer.SetVertices(2, AppMain.makeColor(rgb[0], rgb[1], rgb[2], 1f), offset+index*4, 0, 4);
		}
		
		
		
		/// <summary>
		/// Measures a moving point against two perpendicular axes given as normals: x along xNormal
		/// with half-extent width, y along yNormal with half-extent height. It serves both the bat,
		/// as a box, and the block grid, where yNormal crosses a family of parallel lines height
		/// apart and width is the spacing along them. Projections are kept as magnitudes plus
		/// signs, and the f-prefixed ones are for the position one step later.
		/// </summary>
		public class collisionData
		{
			
			private Vector2 relPos, futPos, dir;
			private Vector2 xNormal, yNormal;
			
			private float width, height;
			public float xPrj, yPrj;
			public int xSign;
			
			private int ySign;
			
			public float fxPrj, fyPrj;
			public int fxSign, fySign;
			
			public float xDistance, yDistance;
			
			
			/// <summary>
			/// Distance along dir between successive lines. Zero means the walk has not started, so
			/// each instance supports a single walk.
			/// </summary>
			private float nextDistance;
			
			private int nextSign;
			private int nextRow, nextRowSign;
			
			public int side;
			
			private int tbiSign;
			
			/// <summary>
			/// yDistance is the distance along dir until |y| reaches height, taken from how much y
			/// closes per step. Example: yPrj 5, height 2 and a unit step that brings the point 1
			/// closer give (5-2)*1/1 = 3. yDif is 0 when moving parallel, which gives a large
			/// sentinel, and negative when moving away.
			/// </summary>
			public collisionData(Vector2 rP, Vector2 d, Vector2 xN, Vector2 yN, float w, float h)
			{
				relPos = rP;
				dir = d;
				xNormal = xN;
				yNormal = yN;
				width = w;
				height = h;
				
				xPrj = relPos.Dot(xNormal);
				yPrj = relPos.Dot(yNormal);
				xSign = FMath.Sign(xPrj);
				xPrj = FMath.Abs(xPrj);
				ySign = FMath.Sign(yPrj);
				yPrj = FMath.Abs(yPrj);
				
				futPos = relPos.Add(dir);
				fyPrj = futPos.Dot(yNormal);
				fySign = FMath.Sign(fyPrj);
				fyPrj = FMath.Abs(fyPrj);
				
				float yDif = yPrj-fyPrj*fySign*ySign;
				
				if (yDif != 0)
					yDistance = (yPrj-height)*dir.Length()/yDif;
				else
					yDistance = 999999f;
			}
			
			/// <summary>
			/// Same as the y distance, but for x against width; callers run it only when an end
			/// test is needed.
			/// </summary>
			public void calcXdistance()
			{
				fxPrj = futPos.Dot(xNormal);
				fxSign = FMath.Sign(fxPrj);
				fxPrj = FMath.Abs(fxPrj);
			
				float xDif = xPrj-fxPrj*fxSign*xSign;
				
				if (xDif != 0)
					xDistance = (xPrj-width)*dir.Length()/xDif;
				else
					xDistance = 999999f;
			}
			
			public bool passed()
			{
				return ySign < 0;
			}
			
			public bool passedTBI()
			{
				return tbiSign < 0;
			}
			
			public bool move2wBat(Vector2 dir)
			{
				return relPos.Dot(dir) < 0f;
			}
			
			public Vector2 toBatInside()
			{
				return toBatInside(1, false);
			}
			public Vector2 toBatInside(int hSign)
			{
				return toBatInside(hSign, true);
			}
			/// <summary>
			/// Offset along yNormal that puts the point at signed y = hSign*height, with hSign
			/// multiplied by xSign when xs is set. Example: y = -0.5, height 2 and hSign 1 give
			/// 2.5, moving the point to y = 2. tbiSign keeps the offset's sign for passedTBI and
			/// spin.
			/// </summary>
			public Vector2 toBatInside(int hSign, bool xs)
			{
				if (xs) hSign *= xSign;
				float hl = (height-hSign*ySign*yPrj)*hSign;
				tbiSign = FMath.Sign(hl);
				return hl*yNormal;
			}
			
			public bool reach(float radiusSq)
			{
				return relPos.LengthSquared() <= radiusSq;
			}
			
			
			/// <summary>
			/// Pushes along yNormal in the direction toBatInside moved the point, scaled by rot, so
			/// it must follow a toBatInside call.
			/// </summary>
			public Vector2 spin(float rot)
			{
				return yNormal*tbiSign*rot;
			}
			
			/// <summary>
			/// Finds the block on the far side of the line just crossed at collPoint. It first
			/// settles the signed row reached and rotates the piece by three on the negative side.
			/// isUp then selects even or odd column counts, which alternate with row parity and
			/// with the direction of travel. The x coordinate gives the column count passed to
			/// getIndex.
			/// </summary>
			public int getNextIndex(Vector2 collPoint, int basePiece, int rowRadius) {
				bool isUp = false;
				side = 0;
				int row = 0;
				int rowSign = 0;
				if (nextRow == 0) {
					row = 1;
					rowSign = ySign*-1;
				} else {
					row = nextRow;
					rowSign = nextRowSign;
				}
				int piece = basePiece;
				if (rowSign < 0) piece = (piece+3)%6;
				if (nextSign*ySign<0) {
					if (nextRow == 0) {
					}
					else if (rowSign != ySign) {
						row++;
						if (row > rowRadius) return -1;
						if (row % 2 == 0)
							isUp = true;
					}
					else if (nextRow == 1) {
						isUp = true;
					}
					else if (row % 2 > 0)
						isUp = true;
				}
				else {
					row++;
					if (row>rowRadius)
						return -1;
					if (row % 2 == 0)
						isUp = true;
				}
				float x = xNormal.Dot(collPoint);
				int pointSign = FMath.Sign(x);
				x = FMath.Abs(x);
				int countPos;
				int trueSign = pointSign*rowSign;
				if (isUp)
					countPos = (int)Math.Floor((x+width/2)/width)*2;
				else
					countPos = (int)Math.Floor(x/width)*2+1;
				return getIndex(countPos, trueSign, piece, rowRadius, row, rowSign);
			}
			
			/// <summary>
			/// Finds the block that contains the point itself. row is ceil(|y|/height), so a point
			/// exactly on a line, past rowRadius or more than 100 along x gives -1. The column
			/// comes from x and is corrected by one when the point lies beyond the slanted edge,
			/// found by comparing x modulo half a width with testZ. A point exactly on an edge
			/// gives -1.
			/// </summary>
			public int getPosIndex(int rowRadius, int basePiece)
			{
				if (xPrj > 100) return -1;
				

				bool isUp = false;
				side = 0;
				int row = (int)FMath.Ceiling(yPrj/height);
				if (row > rowRadius)
					return -1;
				
				int rowSign = ySign;
				float yPrjPR = yPrj%height;
				if (yPrjPR == 0) return -1;
				
				float radHalf = width/2;
				float xMod = xPrj%radHalf;
				
				
				int piece = basePiece;
				if (rowSign < 0) piece = (piece+3)%6;
				
				if (row % 2 == 0)
					isUp = true;
				
				float xPrjC = xPrj;
				int myxSign = xSign;
				
				int countPos;
				int trueSign = myxSign*rowSign;
				bool cond;
				float testZval;
				if (isUp)
				{
					countPos = (int)Math.Floor((xPrjC+radHalf)/width)*2;
					cond = FMath.Floor(xPrjC/radHalf)%2 == 1;
					testZval = testZ(yPrjPR, height, radHalf, cond);
					
					if (cond)
					{	
						if (xMod < testZval) countPos--;
						else if (testZval == xMod) return -1;
					}
					else
					{
						if (xMod > testZval) countPos++;
						else if (testZval == xMod) return -1;
					}
				}
				else
				{
					countPos = (int)Math.Floor(xPrjC/width)*2+1;
					cond = FMath.Floor(xPrjC/radHalf)%2 == 0;
					testZval = testZ(yPrjPR, height, radHalf, cond);
					
					if (cond)
					{
						if (xMod < testZval) countPos--;
						else if (testZval == xMod) return -1;
					}
					else
					{
						if (xMod > testZval) countPos++;
						else if (testZval == xMod) return -1;
					}
					
				}
				
				return getIndex(countPos, trueSign, piece, rowRadius, row, rowSign);
			}
			
			/// <summary>
			/// Horizontal offset of a slanted triangle edge at height y within a half-width:
			/// (y/h)*hw when w is set, ((h-y)/h)*hw otherwise. Example: h 2, hw 1 and y 0.5 give
			/// 0.25 or 0.75.
			/// </summary>
			public float testZ(float y, float h, float hw, bool w) {
				if (w)
					return (y/h)*hw;
				else
					return ((h-y)/h)*hw;
			}
			
			
			/// <summary>
			/// Turns a column count into a block index. The hexagon is split into six pieces, and
			/// ring row holds 2*row - 1 triangles per piece, so the rows before it hold 6*(row-1)².
			/// The index adds piece*(2*row - 1), then row - 1 for the middle of the piece's run,
			/// then the signed offset direction. A count that runs past a piece wraps into its
			/// neighbour, changing side, and climbs one row per further pair of steps. Example: row
			/// 2, piece 1 and offset +1 give 6 + 3 + 1 + 1 = 11.
			/// </summary>
			public int getIndex(int count, int tSign, int piece, int rowRadius, int row, int rowSign)
			{
				if (count > (rowRadius*2-1)) return -1;
				int direction = 0;
				while (Math.Abs(direction) < (row-1)) {
					if (count < 1) {
						break;
					}
					direction += tSign;
					count--;
				}
				if (count > 0) {
					piece = (piece+tSign)%6;
					side = (side-tSign*rowSign*nextSign)%3;
					if (side < 0) side += 3;
					if (piece < 0) piece += 6;
					direction *= -1;
					count--;
					while (count > 0) {
						row++;
						count--;
						if (row > rowRadius) return -1;
						if (count == 0) {
							break;
						}
						direction += tSign;
						count--;
					}
				}
				tSign = Math.Sign(direction);
				direction = Math.Abs(direction);
				int countUnit = (row-1)*(row-1)*6 + piece*(1+(row-1)*2) + row-1 + direction*tSign;
				return countUnit;
			}
			
			
			
			/// <summary>
			/// Walks the line crossings along dir, one per call. The first call goes to firstColl;
			/// later calls advance yDistance by one spacing and the signed row by nextSign. Returns
			/// -2 once the row passes rowRadius, which ends callers' loops, -1 for a crossing
			/// outside the arena circle, or else the block beyond the crossing. yDistance is left
			/// at that crossing, and callers use it as the hit distance.
			/// </summary>
			public int nextColl(int rowRadius, int basePiece) {
				if (nextDistance == 0)
					return firstColl(rowRadius, basePiece);
				else {
					yDistance += nextDistance;
					
					nextRow = nextRow*nextRowSign + nextSign;
					nextRowSign = Math.Sign(nextRow);
					nextRow = Math.Abs(nextRow);
					
					if (nextRow > rowRadius)
						return -2;

					Vector2 collPoint = relPos + dir.Normalize()*yDistance;
					if (collPoint.LengthSquared() > 100f*100f) return -1;
					return getNextIndex(collPoint, basePiece, rowRadius);
				}
			}
			
			/// <summary>
			/// Sets up the walk: nextDistance is the distance along dir between lines, nextSign the
			/// direction of travel across them, and nextRow the first line ahead as a signed row
			/// clamped to rowRadius. yDistance is then moved on by nextRow - 1 spacings from the
			/// line the constructor measured to. Example: height 2 and a dir of length 2 with
			/// dir·yNormal 1 give a spacing of 2/1*2 = 4.
			/// </summary>
			public int firstColl(int rowRadius, int basePiece)
			{
				
				nextDistance = height/dir.Dot(yNormal)*dir.Length();
				nextSign = FMath.Sign(nextDistance);
				nextDistance = FMath.Abs(nextDistance);
				if (nextSign > 0)
					nextRow = (int)FMath.Ceiling(yPrj*ySign/height);
				else
					nextRow = (int)FMath.Floor(yPrj*ySign/height);

				nextRowSign = Math.Sign(nextRow);
				nextRow = Math.Abs(nextRow);

				if (nextRow > rowRadius) nextRow = rowRadius;

				yDistance += (nextRow-1)*nextDistance*nextSign*ySign;

				Vector2 collPoint = relPos + dir.Normalize()*yDistance;
				if (collPoint.LengthSquared() > 100f*100f)
					return -1;

				return getNextIndex(collPoint, basePiece, rowRadius);
			}
			
		}
		
	}
}
