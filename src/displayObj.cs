/*
 * Draws a game HUD into a shared vertex buffer, with every element a 4-vertex quad at a fixed
 * index from the base offset the constructor stores. Quads 0-8 hold three coloured reserve rows
 * and quad 9 is written by AppMain.message. From quad 10 come the stage or question-mark quads,
 * then the rolling score digits at scoreOffset, then the digits of flying scores. Much of the
 * state is static and shared: showqMs, displayStage and hideStage move scoreOffset, and setting
 * dispRot to -1 makes the next update call recompute every position for the current orientation.
 * Each update call steps all animations once. scoreObj keeps the score target, the high scores
 * with their two-slot save files, and the gravity angle that turns the flying numbers.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace ralvevan {
	public class displayObj { 

		/* Halfsize of a char. THIS VALUE IS RELATIVE TO THE SIZE OF THE FONT.
		The displayed size of char is a lot smaller (.7 times for the default font) */
		public const float charhalfsize = 10;

		/// <summary>
		/// Base vertex index of the whole display, stored by the latest constructor and reused by
		/// the static stage methods.
		/// </summary>
		private static int offset;
		/// <summary>
		/// First vertex of the score digits: quad 10 plus whatever the stage or question marks
		/// currently occupy.
		/// </summary>
		private static int scoreOffset;

		/* Number of displays */
		private int dNof;

		// score related display
		public scoreObj score;

		/* The values displayed atm (out of 100, per digit) in the order of buffer. */
		private animDigit redCurr, greenCurr, blueCurr;

		/* The values displayed atm (out of 100; only if visible, per digit) */
		private static animDigit[] currScore;

		// questionmarks on the edges of gameArea
		public questionMarks qMs;

		/// <summary>
		/// Stage counters; only their last decimal digit is drawn, and as ushort they wrap to 0
		/// after 65535.
		/// </summary>
		public static ushort stageA, stageB;
		/// <summary>
		/// Quads taken by the stage readout: 3 while shown, 0 otherwise; update uses it to place
		/// and budget the flying digits.
		/// </summary>
		private static int stageDisplay = 0;

		/// <summary>
		/// Centre of the middle quad of each reserve row, refreshed whenever update repositions the
		/// rows.
		/// </summary>
		public static Vector2[] reservePos;

		/// <summary>
		/// d is the 0..99 rolling form of a digit: tens pick the glyph column, units scroll the v
		/// origin back. Example d = 37, rowOffset 1: column (3+9+1)%10 = 3, so u = 0.3 and v = 0.1
		/// - 0.07 = 0.03.
		/// </summary>
		public static void printDigit(long d, int rowOffset, int index, VertexBuffer buffer) {
			long x = (d / 10 + 9 + rowOffset) % 10;
			float y = (d % 10) / 100f;
			buffer.SetVertices(1, texcoords( x * 0.1f, rowOffset*0.1f -y), index, 0, 4);
		}

 
		/// <summary>
		/// o is the base vertex index and len the quad count from quad 10 on. Positions written
		/// here are replaced on the first update call, since dispRot starts at -1.
		/// </summary>
		public displayObj(int o, int len, VertexBuffer buffer) {
			// set the offset for displays.
			offset = o;

			// number of digit displays
			dNof = len;


			reservePos = new Vector2[3];

			// Each animated reserve digit is the last quad of its row (quads 2, 5, 8); the first
			// two quads of each row keep the fixed glyphs set below.
			redCurr   = new animDigit(2);
			greenCurr = new animDigit(5);
			blueCurr  = new animDigit(8);

			// One rolling digit per possible score digit, indexed from the ones digit and drawn
			// relative to scoreOffset.
			currScore = new animDigit[18];
			for ( int i = 0; i < 18; i++ )
				currScore[i] = new animDigit(i);

			// Row i sits at y = -124 + 30i and column j at x = 266 - 20(3-j), so at 206, 226 and
			// 246; a row spans 12 vertices.
			for (int i = 0; i < 3; ++i) {
				for (int j = 0; j < 3; ++j) {
					buffer.SetVertices(0, AppMain.makeRect(
						charhalfsize, charhalfsize,
						new Vector2(266 - 20*(3-j), -124 + i * charhalfsize * 3 ),
						0, 4), offset + (i * (3*4)) + (j * 4), 0, 4
					);
				}
				buffer.SetVertices(1, texcoords(0.3f, 0.6f), offset + (i * (3*4)), 0, 4);
				buffer.SetVertices(1, texcoords(0.6f, 0.6f), offset + (i * (3*4)) + 4, 0, 4);
			}
				
			// Rows 0, 1 and 2 are tinted red, green and blue, 12 vertices each.
			buffer.SetVertices(2, AppMain.makeColor(1f,0f,0f,1f, 12), offset            , 0, 12);
			buffer.SetVertices(2, AppMain.makeColor(0f,1f,0f,1f, 12), offset + 12, 0, 12);
			buffer.SetVertices(2, AppMain.makeColor(0f,0f,1f,1f, 12), offset + 24, 0, 12);

			// score on (0.0, 0.0)
			buffer.SetVertices(0, AppMain.makeRect(
				charhalfsize, charhalfsize,
				new Vector2(0, 0),
				0, 4), offset  + 36, 0, 4
			);


			// Score digit i starts at x = -256 + (20(n-i) - 10)*0.7; for n = 6, digit 0 is at -179
			// and digit 5 at -249.
			scoreOffset = offset + 40;
			for (int i = 0; i < scoreObj.scoreNofDigits; ++i) {
				buffer.SetVertices(0, AppMain.makeRect(
					charhalfsize, charhalfsize,
					new Vector2(-256 + ((20*(scoreObj.scoreNofDigits-i) - charhalfsize) * .7f), -124),
					0, 4), offset + ((10+i) * 4), 0, 4
				);
                buffer.SetVertices(1, texcoords(0.9f, 0f)   ,    offset + ((10+i) * 4), 0, 4);
				buffer.SetVertices(2, AppMain.makeColor(1f,1f,1f,1f, 4), scoreOffset + (i * 4), 0, 4);
			}
			// Quads left after the score digits get all-zero positions, collapsing them to a point
			// until printFlScores fills them.
			for (int i = 0; i < dNof - scoreObj.scoreNofDigits; ++i) {
				buffer.SetVertices(0, new float[12], scoreOffset + ((scoreObj.scoreNofDigits+i) * 4), 0, 4);
				buffer.SetVertices(1, texcoords(0.9f, 0f)   ,    scoreOffset + ((scoreObj.scoreNofDigits+i) * 4), 0, 4);
				buffer.SetVertices(2, AppMain.makeColor(1f,1f,1f,1f, 4), scoreOffset + ((scoreObj.scoreNofDigits+i) * 4), 0, 4);
			}

			// score object (flying)
			score = new scoreObj(dNof - scoreObj.scoreNofDigits);

            // The question marks start at quad 10; scoreOffset is moved past them only by showqMs.
            qMs = new questionMarks(new Vector2(-150f,0f), 100, 75, 10, offset + 40, buffer);
		}

		/// <summary> Switch displaying questionmarks. Shows regardless of updating arguments. </summary>
		public void showqMs(bool s) {
			// Shown question marks take qMs.number quads from quad 10, so the score digits start
			// after them.
			qMs.show = s;
			if ( s ) 
				scoreOffset = offset + 40 + qMs.number*4;
			else
				scoreOffset = offset + 40;

			// -1 never equals an orientation entry, since all are 0 or positive, so the next
			// update repositions everything.
			dispRot = -1f;
		}
		/// <summary> Switch displaying questionmarks. Shows regardless of updating arguments. </summary>
		public void showqMs(bool s, VertexBuffer buffer) {
			qMs.show = s;
			if ( s ) {
				// Showing rebuilds the marks with 5 instead of 10, rewriting their texture
				// coordinates.
				qMs = new questionMarks(new Vector2(-150f,0f), 100, 75, 5, offset + 40, buffer);
				scoreOffset = offset + 40 + qMs.number*4;
			} else
				scoreOffset = offset + 40;

			dispRot = -1f;
		}
		/// <summary>
		/// Four u,v pairs spanning one 0.1 by 0.1 cell of texture space from (x, y), varying v
		/// before u.
		/// </summary>
		public static float[] texcoords(float x, float y) {
			float[] txc = new float[8];
			txc[0] = x;			txc[1] = y;
			txc[2] = x;			txc[3] = y + 0.1f;
			txc[4] = x + 0.1f;	txc[5] = y;
			txc[6] = x + 0.1f;	txc[7] = y + 0.1f;
			return txc;
		}

		/// <summary> Returns index of where the stage is displayed. </summary>
		public static int displayStage(int incA, int incB, VertexBuffer buffer) {
			// The stage uses the first three quads from quad 10, the same ones the question marks
			// use.
			int offs = offset + 40;

			// A positive increment advances a counter, a negative one resets it to 1, and zero
			// leaves it.
			if ( incA > 0)			stageA++;
			else if ( incA < 0 )	stageA = 1;

			if ( incB > 0)			stageB++;
			else if ( incB < 0 )	stageB = 1;

			// Three large quads at x = -60, 0, 60 and y = 40, turned about the origin by the
			// gravity angle so the readout rotates with the flying numbers.
			for (int i = 0; i < 3; ++i) {
				buffer.SetVertices(0, AppMain.makeRect(
					40,40,
					new Vector2(60*i - 60, 40).Rotate(scoreObj.grav_rot.val),
					scoreObj.grav_rot.val,
					4), offs + (i * (4)), 0, 4
				);
			}
			buffer.SetVertices(2, AppMain.makeColor(1f,1f,1f,1f, 12), offs, 0, 12);
			// Stage 12 uses column 0.2 of row 0.1; the middle quad shows a fixed glyph.
			buffer.SetVertices(1, texcoords(  stageA%10 *0.1f,0.1f )   , offs + 0, 0, 4);
			buffer.SetVertices(1, texcoords(  0.5f  ,0.6f )            , offs + 4, 0, 4);
			buffer.SetVertices(1, texcoords(  stageB%10 *0.1f,0.1f )   , offs + 8, 0, 4);


			stageDisplay = 3;
			// Score digits move past the three stage quads, and the next update redraws them
			// there.
			scoreOffset = offs + stageDisplay*4;

			dispRot = -1f;

			return offs;
		}
		/// <summary> Removes the stage from the display. </summary>
		public static void hideStage() {
			stageDisplay = 0;
			scoreOffset = offset + 40;

			dispRot = -1f;
		}

		/// <summary>
		/// digithalfsize is the score digit half-size in use; newdigithalfsize is the goal,
		/// 190/(2n-1) for n digits, about 17.27 for n = 6. When n grows, update shrinks the current
		/// size by 0.1 per call until it passes the goal: n = 7 gives about 14.6, reached after
		/// about 27 calls.
		/// </summary>
		public static float digithalfsize = 17.27f;
		public static float newdigithalfsize = 190f / (2*scoreObj.scoreNofDigits -1);
		public static float dispRot = -1f;
		/// <summary>
		/// Score layout rotation for each value of scoreObj.top, 0 to 3.
		/// </summary>
		private static float[] orientation = { 0f, FMath.PIOVER2*3, FMath.PI, FMath.PIOVER2 };
		/// <summary>
		/// Returns a quad count: the score digits, one more, the stage or question-mark quads, and
		/// the flying digits drawn.
		/// </summary>
		public int update(int redReserve, int greenReserve, int blueReserve, Random Rnd, bool randomize, bool save, VertexBuffer buffer) {

			// Saving runs only when the caller allows it and a scored flying number has raised a
			// high score.
			if ( save && scoreObj.hsUpdated ) {
				scoreObj.save();
				scoreObj.hsUpdated = false;
			}

			bool rotchange = false;
			bool posres = false;

			/*
			Update orientation, size and position of displays
			*/
			float ori = orientation[scoreObj.top];
			// In a menu the layout is held at rotation 0; either change repositions both the score
			// and the reserve rows.
			if ( ori != dispRot ) {			
				if ( AppMain.menu == 0 )		dispRot = ori;
				else							dispRot = 0;
				rotchange = true;
				posres = true;
			}
			// Each shrink step also needs the score quads redrawn.
			if ( newdigithalfsize < digithalfsize ) {
				digithalfsize -= 0.1f;
				rotchange = true;
			}

			if ( rotchange ) {
				// direction*dis is the screen edge, nativeCenterW or nativeCenterH from the
				// origin; subtracting direction*size moves inward by size.
				float xdis = AppMain.nativeCenterW, xdirection = -1, ydis = AppMain.nativeCenterH, ydirection = -1;	// xdis and ydis are never 0
				float scoreSize = digithalfsize*2*.7f, baiSize = digithalfsize*2*.7f;
				float msgX, msgY;
				if ( AppMain.menu != 0 )
					scoreObj.top = 0;
				// top 2 and 3 move the score to the opposite corner; odd top flips y once more,
				// giving one corner per orientation.
				if ( scoreObj.top > 1 ) {
					xdirection *= -1;
					ydirection *= -1;
				}
				bool vertical = (scoreObj.top%2 == 1);
				// In vertical layouts the digits run along y, so scoreSize holds the 133 inset and
				// baiSize the small sideways one; horizontal layouts swap them.
				if ( vertical ) {
					ydirection *= -1;
					scoreSize = 133;
					if ( scoreObj.isHighscore )
						msgY = digithalfsize * 6 * .7f; 
					else
						msgY = digithalfsize * 3 * .7f;

					msgX = digithalfsize;
					baiSize = digithalfsize*4 * .7f;
				} else {
					baiSize = 133;
					if ( scoreObj.isHighscore )
						msgX = digithalfsize * 6 * .7f;
					else
						msgX = digithalfsize * 3 * .7f;
					msgY = digithalfsize;
					scoreSize = digithalfsize*4 * .7f;
				}

				// The quad 9 message is wider for a high score (6 rather than 3 half-sizes) and
				// gets 0.4 rather than 0.7 as its fourth colour argument.
				if ( scoreObj.isHighscore )
					AppMain.message(
						offset + 4*9, new Vector2(xdirection*xdis - xdirection*msgX, ydirection*ydis - ydirection*msgY),
						digithalfsize * 6*.7f, digithalfsize * 1*.7f,
						1,1,1,0.4f, 0.7f,1,0.8f, dispRot, buffer
					);
				else
					AppMain.message(
						offset + 4*9, new Vector2(xdirection*xdis - xdirection*msgX, ydirection*ydis - ydirection*msgY),
						digithalfsize * 3*.7f, digithalfsize * 1*.7f,
						1,1,1,0.7f, 0.7f,1,0.8f, dispRot, buffer
					);

				// Digit 0's position; flying scores are pulled toward it and scored when they
				// reach it.
				scoreObj.scLoca = new Vector2(xdirection*xdis - xdirection*baiSize, ydirection*ydis - ydirection*scoreSize);

				// The ones digit is innermost; each later digit steps one width,
				// 2*0.7*digithalfsize, toward the edge. Example for 6 digits of half-size 17.27:
				// insets 133, 108.8 and so on down to about 12.1.
				for (int i = 0; i < scoreObj.scoreNofDigits; ++i) {
					if ( vertical ) {
						if ( i > 0 )
							scoreSize -= digithalfsize * 2 * .7f;
					} else {
						if ( i > 0 )
							baiSize -= digithalfsize * 2 * .7f;
					}
					buffer.SetVertices(0, AppMain.makeRect(digithalfsize, digithalfsize,
						new Vector2(xdirection*xdis - xdirection*baiSize, ydirection*ydis - ydirection*scoreSize),
						dispRot, 4), scoreOffset + i * 4, 0, 4);
					buffer.SetVertices(2, AppMain.makeColor(1f,1f,1f,1f,4), scoreOffset + i * 4, 0, 4);
				}	
				// Reserve rows go to the corner opposite the score, each row 30 units further in.
				if ( posres ) {
	            	for (int i = 0; i < 3; ++i) {
						for (int j = 0; j < 3; ++j) {
							Vector2 pos;
							if ( scoreObj.top%2 == 1 )
								pos = new Vector2( 
									xdirection*xdis - xdirection*   (20 + i*charhalfsize*3 ), 
									-ydirection*ydis - ydirection*   (charhalfsize - 20*(3-j)) );
							else
								pos = new Vector2( 
									-xdirection*xdis - xdirection*   (charhalfsize - 20*(3-j)), 
									ydirection*ydis - ydirection*   (20 + i*charhalfsize*3 ) );
							buffer.SetVertices(0, AppMain.makeRect(
								charhalfsize, charhalfsize,
								pos,
								dispRot, 4), offset + (i * 12) + (j * 4), 0, 4);

							if ( j == 1 )
								reservePos[i] = pos;
						}
						// The button area is 90 and 60 units inside the reserve corner, swapping
						// axes with orientation.
						if ( scoreObj.top%2 == 1 ) {
		            		AppMain.buttonAreaX = xdirection*xdis - xdirection*    ( charhalfsize*9 );
	    	        		AppMain.buttonAreaY =                   -ydirection*ydis + ydirection*  (charhalfsize*6);
						}
						else {
							AppMain.buttonAreaX =                   -xdirection*xdis + xdirection*  (charhalfsize*6);
		            		AppMain.buttonAreaY = ydirection*ydis - ydirection*    (charhalfsize*9);
						}
	            	}
				}
			}

			/*
			Update colours atm, digits shown, and animate it if it's necessary
			*/

			redCurr.update(redReserve,offset, false, buffer, Rnd, randomize);
			// Reserve digits roll relative to the base offset and may count down as well as up.
			greenCurr.update(greenReserve,offset, false, buffer, Rnd, randomize);
			blueCurr.update(blueReserve,offset, false, buffer, Rnd, randomize);

			// Digits are taken from the ones upward; shown digits are padded with 0, and the loop
			// goes on while target has more, up to 18. With 6 digits shown, target 1234567 leaves
			// k = 7.
			long tempn = scoreObj.target;
			int k=0;
			while ( k < scoreObj.scoreNofDigits || ( tempn > 0 && k < 18) ) {
				currScore[k].update((int)(tempn % 10), scoreOffset, true, buffer, Rnd, randomize);
				++k;
				tempn /= 10;
			}
			// Extra digits are coloured white and the score widens; scoreNofDigits is never
			// lowered here, and 190/charhalfsize*charhalfsize is just 190.
			if ( k > scoreObj.scoreNofDigits ) {
				for (int n = scoreObj.scoreNofDigits; n < k; n++) {
					buffer.SetVertices(2, AppMain.makeColor(1f,1f,1f,1f,4), scoreOffset + n * 4, 0, 4);
				}
				scoreObj.scoreNofDigits = k;
				newdigithalfsize = 190f/charhalfsize * charhalfsize / (2*scoreObj.scoreNofDigits -1);
			}

			/*
			Update digits that include displaying stage count and questionMarks, and update score object
			 */

			 score.move();

			// With question marks up the flying budget is 0, so no flying digits are drawn;
			// otherwise they get dNof minus the score, stage and one more quad.
			if ( qMs.show ) {
				qMs.update(buffer, Rnd);
				return scoreObj.scoreNofDigits + 1 + qMs.number + score.printFlScores(offset + (10 + scoreObj.scoreNofDigits + qMs.number)*4, 0, buffer);
			} else	
				return scoreObj.scoreNofDigits + 1 + stageDisplay + score.printFlScores(offset + (10 + scoreObj.scoreNofDigits + stageDisplay)*4, dNof - scoreObj.scoreNofDigits - stageDisplay - 1, buffer);
		}

		/// <summary> Class for displaying questionMarks. It displays a number of questionMarks according to parameters </summary>
		/// <param name='center'> The center shared by all questionMarks.</param>
		/// <param name='w'> Width of the maximum allowed area.</param>
		/// <param name='h'> Height of the maximum allowed area.</param>
		/// <param name='n'> Number of questionMarks. It occupies n digits.</param>
		/// <param name='o'> Index of first questionMark.</param>
		/// <param name='buffer'> VertexBuffer in which to print.</param>
		public class questionMarks {
			/// <summary>
			/// marks[0] is centred on the area; the others sit on a spiral around it, each with a
			/// smaller area.
			/// </summary>
			private questionType[] marks;

			private Vector2 center;
			private int areaW;
			private int areaH;
			public int number;

			private int offset;
			
			public bool show = false;

			private class questionType {

				public Vector2 pos;
				private Vector2 cen;
				public int age;
				
				public int size;

				private int height;
				private int width;

				/// <summary>
				/// Texture coordinates are set once here. age starts at 0, so the first update
				/// respawns every mark.
				/// </summary>
				public questionType(Vector2 c, int w, int h, int index, VertexBuffer buffer) {
					buffer.SetVertices(1, displayObj.texcoords( 0.3f, 0.4f ), index, 0, 4);
					cen = c;
					age = 0;
					height = h;
					width = w;
				}
				public void respawn(int index, VertexBuffer buffer, Random rnd) {
					int w = width;
					int h = height;

		            int m;
		            if ( h < w )    m = h;
		            else            m = w;

					// Size is in [m/2, m) for m = min(w, h). Example w 100, h 75: size 37..74;
					// with size 50, offsets span x in [-50, 50) and y in [-25, 25).
					size = rnd.Next(m/2,m);

					w -= size;
					h -= size;

					age = rnd.Next(50,100);

					int qy = rnd.Next(0, h*2) - h;
					int qx = rnd.Next(0, w*2) - w;

					pos = new Vector2(qx, qy) + cen;

					buffer.SetVertices(2, AppMain.randomColor( 0,1, 0.1f,0.6f, rnd ), index, 0, 4);
				}
				/// <summary>
				/// Scales the mark by (100 - age)/100, so it grows from almost nothing to full size
				/// as age counts down, and tilts it by 0.05*hill radians.
				/// </summary>
				public void draw(int index, VertexBuffer buffer) {
					// hill rises from -5 to 10, then 20 - hill folds it down to -14. Age 37 gives
					// 32, folded to -12, a tilt of -0.6; age 8 gives 3, a tilt of 0.15.
					int hill = ((age)%40) - 5;
					if ( hill > 10 )
						hill = 20 - hill;
					buffer.SetVertices(0, AppMain.makeRect(size*((100-age)/100f),size*((100-age)/100f), pos, 0.05f*hill, 4), index, 0, 4);
				}
			}
			public questionMarks(Vector2 c, int w, int h, int n, int o, VertexBuffer buffer) {
				this.center = c;
				this.areaW = w;
				this.areaH = h;
				this.number = n;
				this.offset = o;
				
				marks = new questionType[number];
				marks[0] = new questionType(c, w, h, offset, buffer);
				
				for (int i = 1; i < number; ++i) {
					// Mark i sits at i/n of a turn, radius w/3 + part*w/2 (h likewise). Example w
					// 100, n 5, i 1: radius 33 + 10 = 43 at 72°, qx about 13, so its area width is
					// 87.
					float part = (float)i/number;
					float ang = part * FMath.PI*2;
					float qx = FMath.Cos(ang) * (part * w/2 + (w/3));
					float qy = FMath.Sin(ang) * (part * h/2 + (h/3));
					
					Vector2 quest = c + new Vector2( qx, qy);
					
					marks[i] = new questionType(quest, w-(int)FMath.Abs(qx), h-(int)FMath.Abs(qy), offset + (i * 4), buffer);
				}
				
				show = true;
			}

			public void update(VertexBuffer buffer, Random rnd) {
				if ( show )
					for (int i = 0; i < number; ++i) {
						
						// Respawn comes before draw, so a new mark is drawn at its new size.
						if ( marks[i].age < 1 )
							marks[i].respawn(offset + (i*4), buffer, rnd);
						
						marks[i].draw(offset + (i*4), buffer);
						
						marks[i].age--;
					}
			}
		}

		/// <summary>
		/// One rolling digit quad at vertex i*4 plus the offset passed to update; d is the digit
		/// times 10 plus an in-between step.
		/// </summary>
		private class animDigit {

			private int rowOffset;
			private int d;

			private int index;

			// init
			public animDigit(int i) {
				index = i * 4;
			}

			public void update(int t, int o, bool alwaysPlus, VertexBuffer buffer, Random rnd, bool randomize) {
				// mod steps d one unit toward t*10. Example t = 3, d = 28: it draws 28, then 29,
				// then 30, and stays there.
				int mod = Math.Sign( t*10 - d );	// -1,0,1

				// Squaring turns -1 into 1, so score digits only roll upward and wrap 99 to 0:
				// from d = 50 toward t = 2 they pass 99 and 0 and stop at 20.
				if ( alwaysPlus )
					mod *= mod;
				// Random rows are 0..2, with row 0 excluded when rolling up and row 2 when rolling
				// down; without randomizing, only those two cases are set to row 1.
				if ( randomize ) {
					if ( mod == 0 )		 rowOffset = rnd.Next(0,3);
					else if ( mod > 0 )  rowOffset = rnd.Next(1,3);
					else                 rowOffset = rnd.Next(0,2);
				}
				else {
					if ((mod > 0 && rowOffset == 0) || (mod < 0 && rowOffset == 2))
						rowOffset = 1;
				}

				// The current value is drawn before stepping, so the target shows one call after
				// it is reached.
				printDigit(d, rowOffset, index + o, buffer);
				// d never goes below 0, since mod is -1 only when d > t*10.
				d += mod;
				d %= 100;
			}
		}
		///////////////// SCORE /////////////////
		public class scoreObj {
			public const int maxScoreNofDigits = 18;
			/// <summary>
			/// Eighteen nines, matching maxScoreNofDigits.
			/// </summary>
			private const long maxScore = 999999999999999999;
			public static long target;				// the score that the total count will aim towards
			public static long missedScores;		// Sum of scores that were not converted to flScores.
			private static int difficulty;

			public static int scoreNofDigits = 6;
			public static Vector2 scLoca = new Vector2(-123f, -124f);	// Where the score is displayed.

			private static Vector2 grav = new Vector2(0,1);
			private flScoreType[] flScore;				// flying scores
			/// <summary>
			/// Static although each instance has its own array, so the latest constructor sets it.
			/// </summary>
			private static int flNof;					// flying scores number of

			public static bool flying;
			public static animate grav_rot;

			public static bool isHighscore = false;
			/// <summary>
			/// Orientation 0..3, set by setGrav and forced to 0 by update in menus.
			/// </summary>
			public static int top = 0;

			private static long[] highscores;
			public static bool hsUpdated;

            /// <summary>
            /// Entries 0 and 1 hold high scores, and 2 and 3 the matching one-byte check counters;
            /// saves alternate between the two pairs.
            /// </summary>
            private static readonly string[] SAVE_FILES = new string[4]{
											"/Documents/hiscores1",
											"/Documents/hiscores2",
											"/Documents/hicheck1",
											"/Documents/hicheck2", };
            /// <summary>
            /// check[i] is slot i's counter; the larger one marks the newer copy.
            /// </summary>
            private static byte[] check = new byte[2];
            private static int saveFile;
            private static int loadFile;
			private static bool saveExists = false;

			public scoreObj(int flN) {
				target = 0;
				flNof = flN;
				flScore = new flScoreType[flNof];
				for (int i = 0; i < flNof; ++i)
					flScore[i] = new flScoreType();
				highscores = new long[3];
				hsUpdated = false;
				grav_rot = new animate(0,0, 0.01f, 2*FMath.PI, 0,2*FMath.PI);
				// get the highscores
				if ( !checkSave() ) {
					// Defaults for difficulty indices 0 to 2.
					highscores[0] = 100000;
					highscores[1] = 250000;
					highscores[2] = 500000;
				} else {
					load();
				}
			}

			/// <summary> Sum capped by the target.</summary>
			public static long cappedAdd(long src, long plus) {
				return cappedAdd(src, plus, 1);
			}
			/// <summary> Sum scaling with backtarget. </summary>
			public static long cappedAdd(long src, long plus, int div) {
				// The cap is target/div. Example target 500, div 2: cappedAdd(200, 100, 2) gives
				// 250. If target/div is 0 or less, the result is 1.
				long backTarg = target / div;
				if ( backTarg > 0 )
					return safeAdd( src, plus, backTarg);
				return 1;
			}			
			/// <summary> Sum capped by the maximum score.</summary>
			public static long safeAdd(long src, long plus) {
				return safeAdd(src, plus, maxScore);
			}
			/// <summary> Sum capped by the given maximum.</summary>
			public static  long safeAdd(long src, long plus, long mS) {
				// long addition wraps unless checked, so an overflowing sum falls below src and is
				// capped; a negative plus also falls below src and yields mS.
				long x = src + plus;
				// overflow or over given cap
				if ( x < src || x > mS )
					x = mS;
				return x;
			}

			/// <summary> Show the highscore instead of the total count.</summary>
			public static void showHighscore(int diff, VertexBuffer buffer) {
				// The counter rolls to the stored high score, and the next update redraws the
				// layout for it.
				difficulty = diff;
				target = highscores[difficulty];
				isHighscore = true;
				dispRot = -1f;
			}
			/// <summary> Resets the missedScores. </summary>
			public void resetMissed() {
				missedScores = 0;
			}
			/// <summary> Resets the score. </summary>
			public static void resetScore(int diff, Random rnd, VertexBuffer buffer){
				resetScore( 0, diff, rnd, buffer );
			}
			/// <summary> Resets the score. </summary>
			public static void resetScore(long score, int diff, Random rnd, VertexBuffer buffer) {
				// Digits roll to the new target rather than jump, and only upward.
				difficulty = diff;
				target = score;
				isHighscore = false;
				dispRot = -1f;
			}
			/// <summary> Check if a highscore save is saved.</summary>
			public static bool checkSave() {
				// Reads one byte of each check file into check[i]; a missing file keeps the
				// earlier value. saveExists becomes true if any counter is positive.
				for (int i = 0; i < 2; ++i) {
		            if ( System.IO.File.Exists( SAVE_FILES[2 + i] ) ) {
			            using ( System.IO.FileStream fs = System.IO.File.Open( SAVE_FILES[2 + i], System.IO.FileMode.Open ) ) {
							if ( fs != null ) {
								fs.Read(check, i, 1);
								fs.Close();

								if (check[i] > 0) {
									saveExists = true;
								}
							} else check[i] = 0;
						}               
					}
				}
				
				/// loads the file with the biggest check value
				if (check[0] > check[1]) {
					loadFile = 0;
				}
				else {
					loadFile = 1;
				}
				// Ties load slot 1; saving goes to the other slot.
				saveFile = (loadFile + 1) % 2;

				return saveExists;
			}

			/// <summary> Saves the highscores.</summary>
			public static void save() {
				// add to the bytearray and save
				byte[] save = new byte[3*8];
				// Three 8-byte integers in machine byte order, 24 bytes.
				System.Buffer.BlockCopy(BitConverter.GetBytes(highscores[0]), 0, save,   0, 8);
				System.Buffer.BlockCopy(BitConverter.GetBytes(highscores[1]), 0, save,   8, 8);
				System.Buffer.BlockCopy(BitConverter.GetBytes(highscores[2]), 0, save,  16, 8);
				using ( var fs = System.IO.File.Open(SAVE_FILES[saveFile], System.IO.FileMode.Create) ) {
					fs.SetLength( save.Length );
					fs.Write(save, 0, save.Length);
					fs.Close();
				}

				// The counter is written after the score file, so the larger counter names the
				// latest completed save. Past 200 the counters restart at 1 and 0 to fit a byte.
				// Example [3,4] with load slot 1: slot 0 is written and gets counter 5.
				check[saveFile] = (byte)(check[loadFile] + 1);	
				if (check[saveFile] > 200) {
					check[saveFile] = 1;
					check[loadFile] = 0;

					using ( var fs = System.IO.File.Open(SAVE_FILES[2 + loadFile], System.IO.FileMode.Create) ) {
						fs.SetLength( 1 );
						fs.Write(check, loadFile, 1);
						fs.Close();
					}
				}
				using ( var fs = System.IO.File.Open(SAVE_FILES[2 + saveFile], System.IO.FileMode.Create) ) {
					fs.SetLength( 1 );
					fs.Write(check, saveFile, 1);
					fs.Close();
				}

				// The slot just written is the one read next, and the other is overwritten next.
				saveFile = loadFile;
				loadFile = (loadFile + 1) % 2;
			}
			/// <summary> Load the highscores</summary>
			public static bool load() {
				// Expects at least 24 bytes; returns false if the file is missing.
				if ( System.IO.File.Exists( SAVE_FILES[loadFile] ) ) {
		            using ( System.IO.FileStream fs = System.IO.File.Open( SAVE_FILES[loadFile], System.IO.FileMode.Open ) ) {
						if ( fs != null ) {
							long size;
							byte[] save;

							size = fs.Length;
							save = new byte[size];
							fs.Read(save, 0, (int)size);
							fs.Close();

							highscores[0] = System.BitConverter.ToInt64(save, 0);
							highscores[1] = System.BitConverter.ToInt64(save, 8);
							highscores[2] = System.BitConverter.ToInt64(save, 16);
						
							return true;						
						}
			        }               
				}
				return false;				
			}
			/// <summary> Sets grav toward manual and automatic accelerometer values. According to direction it sets gravitation for flScores. </summary>
			/// <param name="g"> Normalized Accelerometer values.</param>
			/// <param name="topSelect"> Whether the screen direction may be changed too.</param>
			public void setGrav(Vector2 g, bool topSelect) {
				// g with squared length 0.1 or less never sets a new angle; otherwise the angle
				// changes only if g's direction differs from the last g by more than 0.0005 in
				// squared unit-vector difference.
				float glensq = g.LengthSquared();
				bool gsmall;
				if ( glensq > 0.1f ) {
					Vector2 gravChange = grav.Normalize();
					gravChange = gravChange.Add( -g.Normalize() );
					gsmall = ( gravChange.LengthSquared() > 0.0005f ) ? false : true; }
				else gsmall = true;

				if ( ! gsmall ) {
					// g = (0,1) gives 2π and g = (1,0) gives 3π/2.
					grav_rot.setTarget(FMath.PIOVER2*3 + FMath.Atan2(g.Y, g.X) );
				}

				// top changes only when the target is within π/8 of a multiple of π/2 and the
				// tilt's squared length exceeds 0.3, so diagonal tilts keep the orientation.
				if ( topSelect && glensq > 0.3f && FMath.Abs( grav_rot.target%FMath.PIOVER2 - FMath.PIOVER4) > FMath.PIOVER4*0.5f ) {
					// Rounds to the nearest quarter turn and counts in reverse: 2π gives
					// floor(4.5) = 4 and top 0, 3π/2 gives top 1, π gives top 2.
					top = (4 - (int)FMath.Floor( (grav_rot.target + FMath.PIOVER4)/FMath.PIOVER2)%4)%4;

					soundObj.setTop(top);
				}
				grav_rot.doStep();
				// The raw g is kept for the next comparison and as the pull used in move.
				grav = g;
			}

			/// <summary> Overloading method to leave off bai field.</summary>
			/// <param name='n'> The number of added score.</param>
			/// <param name='p'> Location of scored object.</param>
			public void addScore(long n, int c1, int c2, Vector2 p) {
				addScore(n, c1, c2, p, 0);
			}
			/// <summary> Adds a flying score.</summary>
			/// <param name='n'> The number of added score.</param>
			/// <param name='c1'> The primary Body colour.</param>
			/// <param name='c2'> The Secondary Body colour.</param>
			/// <param name='p'> Location of scored object.</param>
			public void addScore(long n, int c1, int c2, Vector2 p, int b) {
				
				int i = 0;
				if ( c2 < 0 )  // only one colour
					c2 = c1;
				
				// find an empty slot
				while ( flScore[i].age >= 0 ) {
					// When every slot is busy, the oldest score is added to the total at once and
					// its slot reused; flNof must be at least 1.
					i++;
					// if all are full, force oldest to score and use its slot
					if ( i >= flNof) {
						int oldest = 0;
						int oldage = 0;
						for ( i = 0; i < flNof; ++i )
							if ( flScore[i].age > oldage ) {
								oldage = flScore[i].age;
								oldest = i;
							}
						flScore[oldest].score();
						i = oldest;
						break;
					}
				}
				flScore[i].schedule(n, c1, c2, p, b);
			}
			/// <summary>
			/// Each active score is pulled toward scLoca with strength age/30 plus half the
			/// gravity, damped by 0.9 per call, and scores once within charhalfsize of it on both
			/// axes.
			/// </summary>
			public void move() {
				
				float scoreToX = 0, scoreToY = 0;
				
				for (int i = 0; i < flNof; ++i)
					if ( flScore[i].age >= 0 ){
						// Check distance to the display
						float dirY = flScore[i].pos.Y - scLoca.Y;
						if ( ( (scoreToY = FMath.Abs( dirY )) < charhalfsize)
						  && ( (scoreToX = FMath.Abs( flScore[i].pos.X - scLoca.X )) < charhalfsize ) ) {
							/// Score if in display
							flScore[i].score();
						}
						else {
							/// Move the score 
								// gravity
							flScore[i].dir += (scLoca.Subtract(flScore[i].pos)).Normalize() * ((float)flScore[i].age)/30 + grav/2;
								flScore[i].age++; if ( flScore[i].age > 50 ) flScore[i].age = 50;
								flScore[i].dir *= 0.9f;
								flScore[i].pos += flScore[i].dir;
							/// New digit
							if ( flScore[i].age > 40 && flScore[i].bai > 0) {
								// After more than 40 steps, if doublings are left, one is spent:
								// number doubles, age resets, and the score is pushed off at (100
								// - distance)/3. score() spends the rest, so the total is always n
								// times 2^b: 100 with b = 2 adds 400.
								flScore[i].bai--;
								flScore[i].age = 0;

								/// change the flScore[i].dir
								Vector2 front = flScore[i].pos - scLoca;
								float spdf = (100 - front.Length())/3;
								if ( spdf < 0 ) spdf = 0;
								flScore[i].dir = front.Normalize() * spdf;
								
								flScore[i].number = safeAdd(flScore[i].number, flScore[i].number);
							}
						}
					}
			}
			/// <summary>
			/// Fills at most fdNof consecutive quads from offset and returns how many; flying is
			/// true if any active score was met.
			/// </summary>
			public int printFlScores(int offset, int fdNof, VertexBuffer buffer) {
				int draws = 0;
				flying = false;
				for (int i = 0; i < flNof; ++i)
					if ( flScore[i].age >= 0 ) {
						
					flying = true;
					long fsnumber = flScore[i].number;
					long flsc;
					int nro = 0;
					// Digits run from the ones upward, each 16 units back along the gravity angle:
					// 305 shows 5 at pos, 0 at 16 back and 3 at 32 back.
					while ( draws < fdNof && ((fsnumber > 0) || (fsnumber/10 > 0)) ) {
						flsc = fsnumber % 10;
						buffer.SetVertices(0, AppMain.makeRect(
							charhalfsize, charhalfsize,
							flScore[i].pos - new Vector2(16*FMath.Cos(grav_rot.target) ,
														 16*FMath.Sin(grav_rot.target) )*nro,
							grav_rot.target, 4), offset + (draws * 4), 0, 4);
						// Times 10 gives a value with no in-between step, so the digit does not
						// scroll.
						printDigit(flsc*10, flScore[i].rndOffset, offset + (draws *4), buffer);
						// Vertices 0 and 2 take the first colour, 1 and 3 the second.
						buffer.SetVertices(2, AppMain.makePrimaryColor(flScore[i].color1, 0.7f, 1), offset + (draws * 4), 0, 1);
						buffer.SetVertices(2, AppMain.makePrimaryColor(flScore[i].color1, 0.7f, 1), offset + (draws * 4)+2, 0, 1);
						buffer.SetVertices(2, AppMain.makePrimaryColor(flScore[i].color2, 0.7f, 1), offset + (draws * 4)+1, 0, 1);
						buffer.SetVertices(2, AppMain.makePrimaryColor(flScore[i].color2, 0.7f, 1), offset + (draws * 4)+3, 0, 1);
						
						nro++;
						
						fsnumber /= 10;
						
						draws++;
					}

					if ( draws >= fdNof ) {
						break;
					}
				}
				return draws;
			}

			/// <summary>
			/// age -1 marks a free slot.
			/// </summary>
			private class flScoreType {			/// flScore

				public Vector2 pos;
				public Vector2 dir;					// direction where going
				public int age;						// for scaling away
				public long number;

				public int color1;
				public int color2;
				public int rndOffset;
				public int bai;						// bonus multiplier

				public flScoreType () {
					age = -1;
				}

				public void schedule(long n, int c1, int c2, Vector2 p, int b) {
					// A number of 0 or less leaves the slot free, so it is never shown or scored.
					number = n;
					bai = b;
					if ( number > 0 )	age = 0;
					else                age = -1;
					
					pos = p; 
					dir = new Vector2(0,0);
					color1 = c1;
					color2 = c2;
				}
				/// <summary> Adds the score to the total, applying the bonus multiplier. </summary>
				public void score() {
					// The remaining doublings go first, then the capped sum goes into the shared
					// target; a new high score for the current difficulty flags a save and a
					// relayout.
					for (int i = 0; i < bai; ++i) {
						number = scoreObj.safeAdd(number, number);
					}					
					
					target = scoreObj.safeAdd(target, number);
					if ( target > highscores[difficulty] ) {
						highscores[difficulty] = target;
						isHighscore = true;
						dispRot = -1f;
						hsUpdated = true;
				    }
					age = -1;
				}
			}
		}
	}
}
