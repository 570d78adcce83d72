/*
 * Builds and runs a hexagonal field of triangular blocks laid out in rings around the origin. Ring
 * r holds six pieces of 2r+1 triangles, and a field of rows rings is stored flat, with ring r
 * starting at index 6r². The blockObj constructor places every triangle and writes its corners
 * into the vertex buffer at a reversed slot. It then mutes (removes) a random share of blocks in a
 * pattern chosen by fieldShape. paintBlocks shifts the corner colour targets of a hit block and
 * its neighbours, and update steps those colours each frame, re-uploads them, rotates settled
 * blocks and turns blocks whose colour has collapsed to one strong channel into items. The static
 * remaining and beginning counts are shared by all instances and drive speed, reach distance and
 * paint strength.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using System;
using Sce.PlayStation.Core.Environment;

namespace ralvevan {
    public class blockObj {

        /// <summary>
        /// One corner's red, green and blue as animate values. Paint and copy change their target,
        /// while update reads and uploads their current val.
        /// </summary>
        public class cornerColor {
            public animate red = new animate(1f, 1f, 0f, -1f, 0f, 1f);		// 0 ~ 1
            public animate green = new animate(1f, 1f, 0f, -1f, 0f, 1f);	// 0 ~ 1
            public animate blue = new animate(1f, 1f, 0f, -1f, 0f, 1f);	// 0 ~ 1
            
            /// <summary>
            /// Each channel is rebuilt with the given value as its second argument, so the field
            /// initializers above are replaced on every construction.
            /// </summary>
            public cornerColor(float r, float g, float b){
                red     = new animate( 0f, r, 0.01f,-1f, 0f, 1f);
                green	= new animate( 0f, g, 0.01f,-1f, 0f, 1f);
                blue	= new animate( 0f, b, 0.01f,-1f, 0f, 1f);
            }
            
            public void mute(){
                red.setTarget(0f);
                green.setTarget(0f);
                blue.setTarget(0f);
            }
            
            /// <summary>
            /// Compares targets rather than current values. Ties go to the later channel only for
            /// red against green: equal red and green return 1, but blue must be strictly greater
            /// than the winner, so targets 0.5, 0.5, 0.5 return 1.
            /// </summary>
            public int getDominant(){
                int domine;
                float[] dominant = new float[3];
                dominant[0] = red.target;
                dominant[1] = green.target;
                dominant[2] = blue.target;
                
                domine = dominant[0] > dominant[1] ? 0 : 1;
                domine = dominant[2] > dominant[domine] ? 2 : domine;
                return domine;
            }
            
            /// <summary>
            /// Only targets are copied, each with time 20, so the copied colour is reached through
            /// the animation rather than instantly.
            /// </summary>
            public void copy(cornerColor src){
                red.setTarget(src.red.target);
                green.setTarget(src.green.target);
                blue.setTarget(src.blue.target);
                red.setTime(20f);
                green.setTime(20);
                blue.setTime(20);
            }
        }

        public class corner {
            public cornerColor color; // coefficent 0~1
            public Vector2 pos;
            
            /// <summary>
            /// Sets targets only; the visible val moves toward them through doStep in update.
            /// </summary>
            public void setColor(float r, float g, float b) {
                color.red.setTarget(r);
                color.green.setTarget(g);
                color.blue.setTarget(b);
            }
            
            /// <summary>
            /// Steps are taken as absolute values, so a negative argument gives the same step as
            /// its positive.
            /// </summary>
            public void setStep(float r, float g, float b) {
                color.red.setStep(FMath.Abs(r));
                color.green.setStep(FMath.Abs(g));
                color.blue.setStep(FMath.Abs(b));
            }
            
            /// <summary>
            /// Works from the current target, not the displayed value, so repeated paints
            /// accumulate even before the colour catches up.
            /// </summary>
            public void adjustColor(float r, float g, float b) {
                setColor(color.red.target + r, color.green.target + g, color.blue.target + b);
            }
            
            public void setTimes(float r, float g, float b){
                color.red.setTime(r);
                color.green.setTime(g);
                color.blue.setTime(b);
            }
            
            public void copy(corner src){
                color.copy(src.color);
            }
            
        }
        
        /// <summary>
        /// A single triangle with three coloured corners, its accumulated score, its rounded
        /// centroid (x, y) and whether it can still be hit.
        /// </summary>
        public class blockType {
            public corner A;
            public corner B;
            public corner C;
            public long score;
            public int x;
            public int y;
            public bool collidable = false;
            public int lastHitScore;
            public int lastHitColor;
            
            public blockType(System.Random rnd) {
                collidable = true;
                score = 0;
                lastHitScore = 1;
                lastHitColor = -1;
                // Every construction adds one to the shared remaining count, and mute takes one
                // away. The blockObj constructor resets the count before building, so it ends up
                // equal to length.
                remaining++;
                
                A = new corner();
				B = new corner();
				C = new corner();
				// Next(0, 256) / 255 gives each channel a value from 0 to 1 inclusive.
				A.color = new cornerColor(rnd.Next(0, 256) / 255.0f, rnd.Next(0, 256) / 255.0f, rnd.Next(0, 256) / 255.0f);
				B.color = new cornerColor(rnd.Next(0, 256) / 255.0f, rnd.Next(0, 256) / 255.0f, rnd.Next(0, 256) / 255.0f);
				C.color = new cornerColor(rnd.Next(0, 256) / 255.0f, rnd.Next(0, 256) / 255.0f, rnd.Next(0, 256) / 255.0f);
				// Positions start at the origin and are set by the blockObj layout loop.
				A.pos   = new Vector2(0, 0);
				B.pos   = new Vector2(0, 0);
				C.pos   = new Vector2(0, 0);
            }
            
            public void setStep(float s){
                A.setStep(s, s, s);
                B.setStep(s, s, s);
                C.setStep(s, s, s);
            }
            
            public void rotate() {
                rotateCW();
            }

            public void rotate(bool CCW) {
                if (CCW) rotateCCW();
                else rotateCW();
            }

            /// <summary>
            /// A takes B's target, B takes C's and C takes A's old one. The temporary corner is
            /// needed because copy overwrites A before C can read it.
            /// </summary>
            public void rotateCW() {	// clockwise
                corner tmp = new corner();
                tmp.color = new cornerColor(0.0f,0.0f,0.0f);
                tmp.copy(A);
                A.copy(B);
                B.copy(C);
                C.copy(tmp);
            }

            public void rotateCCW() {	// counterclockwise
                corner tmp = new corner();
                tmp.color = new cornerColor(0.0f,0.0f,0.0f);

                tmp.copy(C);
                C.copy(B);
                B.copy(A);
                A.copy(tmp);
            }
            
            /// <summary>
            /// Adds score and nudges all three corner colour targets toward one channel. Corners
            /// nearer the hit point move more, and side picks the timing passed to each corner.
            /// </summary>
            public void paint(float base1, float base2, Vector2 pos, int side, int color, long addScore, int combo){
                score = displayObj.scoreObj.cappedAdd(score, addScore);
                
                
				// Paint strength grows as blocks are destroyed. For example, pow.stat 5, base1 0,
				// base2 10, beginning 100 and remaining 40 give (5 + 0 + 10·60/100)/10 = 1.1.
				float d = (AppMain.bat.pow.stat + base1 + base2 * (beginning - remaining) / beginning) / 10.0f;
				// Corner weights come from squared distances to the hit, with a corner weighted by
				// the other two corners' share of the total. The weights always sum to 2·d: with
				// lenA 0 and lenB = lenC = 100, A gets d and B and C get d/2 each.
				float lenA = A.pos.DistanceSquared(pos);
				float lenB = B.pos.DistanceSquared(pos);
				float lenC = C.pos.DistanceSquared(pos);
				float lenS = lenA + lenB + lenC;
				lenA = (lenS - lenA) / lenS * d;
				lenB = (lenS - lenB) / lenS * d;
				lenC = (lenS - lenC) / lenS * d;
				float tA, tB, tC, dr, dg, db, dR, dG, dB, dr2, dg2, db2;
                
				tA = tB = tC = 0;
				
				// The corner that is not on the hit edge (the same side numbering flash uses) is
				// given time 60, and the other two get 20. A side outside 0 to 2 leaves all times
				// at 0.
				switch(side) {
				case 0:
					tB = 60.0f;
					tA = tC = 20.0f;
					break;
				case 1:
					tC = 60.0f;
					tA = tB = 20.0f;
					break;
				case 2:
					tA = 60.0f;
					tB = tC = 20.0f;
					break;
				}
				
				dr = dg = db = dR = dG = dB = dr2 = dg2 = db2 = 0;
                
				// The chosen channel gains half of each corner weight and the other two lose a
				// sixth each. With weight 1.1 and colour 0, red rises by 0.55 and green and blue
				// fall by about 0.183. A colour outside 0 to 2 changes nothing.
				switch (color) {
				case 0:
					dr = lenA / 2;
					dg = -lenA / 6; db = -lenA / 6;
					dR = lenB / 2;
					dB = -lenB / 6; dG = -lenB / 6;
					dr2 = lenC / 2;
					dg2 = -lenC / 6; db2= -lenC / 6;
					break;
				case 1:
					dg = lenA / 2;
					dr = -lenA / 6; db = -lenA / 6;
					dG = lenB / 2;
					dR = -lenB / 6; dB = -lenB / 6;
					dg2 = lenC / 2;
					db2 = -lenC / 6; dr2= -lenC / 6;
					break;
				case 2:
					db = lenA / 2;
					dr = -lenA / 6;
					dg = -lenA / 6;
					dB = lenB / 2;
					dR = -lenB / 6;
					dG = -lenB / 6;
					db2 = lenC / 2;
					dr2 = -lenC / 6; dg2= -lenC / 6;
					break;
				}
				
				this.A.adjustColor(dr, dg, db);
				this.B.adjustColor(dR, dG, dB);
				this.C.adjustColor(dr2, dg2, db2);
				
				this.A.setTimes(tA, tA, tA);
				this.B.setTimes(tB, tB, tB);
				this.C.setTimes(tC, tC, tC);
				
			}
			
			/// <summary>
			/// Fades all corner targets to black and takes the block out of collision and out of
			/// the remaining count.
			/// </summary>
			public void mute() {
				this.A.color.mute();
				this.B.color.mute();
				this.C.color.mute();
				this.collidable = false;
				remaining--;
			}
        }
        
        /// <summary>
        /// Block i covers three vertices at offset + (length-1-i)·3 in both streams. Stream 0 holds
        /// xyz and stream 1 holds rgba.
        /// </summary>
        public blockType[] block;
        private int offset;
        private int rows;
        public int length;
        /// <summary>
        /// Shared by every instance. It counts blocks still collidable and is used for speed,
        /// reach, blmag and destroyed.
        /// </summary>
        public static int remaining;
        /// <summary>
        /// The number of collidable blocks right after the constructor's muting. paint, blmag and
        /// destroyed measure progress against it.
        /// </summary>
        private static float beginning;
        /// <summary>
        /// Set to 8·rows², so remaining/speedblocks never exceeds 0.75 and speed stays between
        /// spdBase/4 and spdBase.
        /// </summary>
        private static float speedblocks;
        private static float reachpixel;
        public float speed;
        public static Vector2 axis0;
        public static Vector2 axis60;
        public static Vector2 axis120;
        public static float axis;
        public static Vector2 alti0;
        public static Vector2 alti60;
        public static Vector2 alti120;
        public static float alti;
        private static float spdBase;
        private static float paintBase = 0.0f;
        private static float paintBase0 = 0.0f;
        
        /// <summary>
        /// Lays out the field, uploads positions and colours, mutes blocks by the chosen fieldShape
        /// pattern, then derives beginning, speed and reach from what is left.
        /// </summary>
        public blockObj(int o, int r, float mute, float twist, int fieldShape, int distribution, int rowOf3, float spd, VertexBuffer buffer) {
            spdBase = spd / 8.0f;
            offset = o;
            rows = r;
            // Reset before the blocks are created, because each blockType constructor increments
            // it.
            remaining = 0;
            
            Random rnd = new Random();
            
            
            // 1.0471976 and 2.0943952 are π/3 and 2π/3 radians, so the three unit axes sit 60°
            // apart, all rotated by twist.
            axis0   = new Vector2(FMath.Cos(0.0000000f + twist),FMath.Sin(0.0000000f + twist));
			axis60  = new Vector2(FMath.Cos(1.0471976f + twist),FMath.Sin(1.0471976f + twist));
			axis120 = new Vector2(FMath.Cos(2.0943952f + twist),FMath.Sin(2.0943952f + twist));
            // Edge length of one triangle. With rows 10 it is 9, and the outermost ring reaches
            // rows·axis = 90 from the origin.
            axis = 90.0f / rows;
           
            // With twist 0, axis0 = (1, 0) and axis120 = (-0.5, 0.866), so alti0 = (0,
            // 0.866·axis). alti is the height √3/2·axis of a triangle with edge axis, and each
            // alti vector is perpendicular to its axis before being reduced to a unit direction.
            alti0 = axis0 * axis / 2 + axis120 * axis;
			alti60 = axis60 * axis / 2 - axis120 * axis;
			alti120 = axis120 * axis / 2 + axis0 * axis;
            alti = alti0.Length();
            alti0 = alti0.Normalize();
            alti60 = alti60.Normalize();
            alti120 = alti120.Normalize();
            
            // length is the sum of 6(2r+1) over r < rows, which is 6·rows².
            length = rows * rows * 6;
            speedblocks = rows * rows * 8;
            block = new blockType[length];
            
            // Edge vector used to place the new corner C while walking piece p of a ring.
            Vector2[] steps = {axis60 * blockObj.axis, axis0 * blockObj.axis, - axis120 * blockObj.axis, - axis60 * blockObj.axis, - axis0 * blockObj.axis, axis120 * blockObj.axis};

            // Zeroes the first 90·5 vertex slots from offset in both streams before any block is
            // written.
            for (int i = 0; i < 90 * 5; i++) {
            	buffer.SetVertices(0, new float[3] {0.0f, 0.0f, 0}, offset + i, 0, 1);
            	buffer.SetVertices(1, new float[4] {0, 0, 0, 0}, offset + i, 0, 1);
            }
            
            // After this loop remaining equals length, and every block has a random colour
            // uploaded with alpha 1.
            for (int i = 0; i < length; i++) {
            	block[i] = new blockType(rnd);
            	setColorBuffer(buffer, i, 1.0f);
            }
            
            int BlockId = 0;
            for (int row = 0; row < rows; row++) {
                for (int p = 0; p < 6; p++) {
                    for (int d = 0; d < 1 + row * 2; d++) {
                        // The first triangle of piece 0 is anchored on the negative axis0 ray,
                        // with B at ring radius row and A one edge farther out. Later pieces keep
                        // the previous triangle's B, start from its C and turn by steps[p].
                        if (d == 0) {
                            if (p == 0) {
                                block[BlockId].A.pos = - axis0   * blockObj.axis * (row + 1);
                                block[BlockId].B.pos = - axis0   * blockObj.axis *  row;
                                block[BlockId].C.pos = block[BlockId].A.pos + axis60 * blockObj.axis;
                            } else {
                                block[BlockId].A.pos = block[BlockId - 1].C.pos;
                                block[BlockId].B.pos = block[BlockId - 1].B.pos;
                                block[BlockId].C.pos = block[BlockId].A.pos + steps[p];
                            }
                        } else {
                            // Each following triangle shares the B–C edge of its predecessor (B
                            // becomes A, C becomes B), and C advances by steps[p], giving a zigzag
                            // strip.
                            block[BlockId].A.pos = block[BlockId - 1].B.pos;
                            block[BlockId].B.pos = block[BlockId - 1].C.pos;
                            block[BlockId].C.pos = block[BlockId].A.pos + steps[p];
                        }
                        
                        // Rounded centroid used by reach and blockPos.
                        block[BlockId].x = (int)FMath.Round((block[BlockId].A.pos.X + block[BlockId].B.pos.X + block[BlockId].C.pos.X) / 3.0f);
						block[BlockId].y = (int)FMath.Round((block[BlockId].A.pos.Y + block[BlockId].B.pos.Y + block[BlockId].C.pos.Y) / 3.0f);
						
						// Block 0 lands in the last three vertices and the outermost ring in the
						// first. flash and setColorBuffer use the same reversed mapping.
						buffer.SetVertices(0, new float[9] {block[BlockId].A.pos.X, block[BlockId].A.pos.Y, 0, block[BlockId].B.pos.X, block[BlockId].B.pos.Y, 0, block[BlockId].C.pos.X, block[BlockId].C.pos.Y, 0}, offset + (length - 1 - BlockId) * 3, 0, 3);
						
						BlockId++;
                    }
                }
            }
            
            // At exactly 1, every piece-row is muted at full rate, which leaves no collidable
            // block.
            if (mute == 1.0f) muteAll(mute, rnd);
            else if (fieldShape == 0) {
            	float lineArt = 1.0f / 6.0f;
				// With mute 0.5: floor(0.1667/0.5·10) = 3, giving 7, which is raised to 9.
				// maxDistribution 12 is capped to 11, and an out-of-range distribution becomes
				// Next(9, 11), which returns 9 or 10.
				int maxDominance = 10 - (int)FMath.Floor(lineArt / mute * 10);	// LineArt mode Blocks no mute.
				if (maxDominance < 9) maxDominance = 9 /*incomplete cannot*/;
				int maxDistribution = maxDominance + 3;
				if (maxDistribution > 11) maxDistribution = 11;
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				// The mute share is split between five ordinary pieces and one special piece, each
				// divided by its share of the field. With mute 0.5 and distribution 9, ordinary
				// pieces get 0.45/(5/6) = 0.54 and the special piece gets 0.05·6 = 0.3. A
				// distribution of 11 makes the special share negative, so that piece keeps all its
				// blocks.
				float percentage = mute * (distribution / 10.0f);
				float percentageOf3 = mute * ((10 - distribution) / 10.0f);
				// A rowOf3 outside 0 to 5 is replaced by a random piece.
				if (rowOf3 < 0 || rowOf3 > 5) rowOf3 = rnd.Next(0, 6);
				for (int i = 0; i < 6; i++) {
					if (i == rowOf3) mutePiece(percentageOf3 / lineArt, i, rnd);
					else mutePiece(percentage / (1 - lineArt), i, rnd);
				}
			} else if (fieldShape == 1) {
				float lineArt = 1.0f / 6.0f;
				int maxDominance = 10 - (int)FMath.Floor(lineArt / mute * 10);	// LineArt mode Blocks no mute.
				if (maxDominance < 9) maxDominance = 9 /*incomplete cannot*/;
				int maxDistribution = maxDominance + 3;
				if (maxDistribution > 11) maxDistribution = 11;
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				// Ordinary pieces are muted only in rows 0 to rows-2, so the outer ring survives.
				// scale is their share of the field without that ring, (2·rows-1)/rows² being the
				// outer ring's fraction.
				float cent = rows * rows;
				float hol = (rows - 1) * (rows - 1);
				float scale = 1 - lineArt - 5 * ((cent - hol) / cent) / 6;
				float percentage = mute * (distribution / 10.0f) / scale;
				if (percentage > 1.0f) percentage = 1.0f;
				float percentageOf3 = mute * ((10 - distribution) / 10.0f);
				if (rowOf3 < 0 || rowOf3 > 5) rowOf3 = rnd.Next(0, 6);
				for (int i = 0; i < 6; i++) {
					if (i == rowOf3) mutePiece(percentageOf3 / lineArt, i, rnd);
					else mutePiece(percentage, i, 0, rows - 1, rnd);
				}
			} else if (fieldShape == 2) {
				// Alternate rows get different rates, weighted by the share of rows with each
				// parity. Even and odd row counts swap which rows get the larger share.
				int oddRows = rows / 2;
				float lineArt = (float)oddRows / rows;
				int maxDominance = 10 - (int)FMath.Floor(lineArt / mute * 10);	// LineArt mode Blocks no mute.
				if (maxDominance < 0) maxDominance = 0 /*incomplete cannot*/;
				int maxDistribution = maxDominance + 2;
				if (maxDistribution > 10 * (1 - lineArt)) maxDistribution = (int)(10 * (1 - lineArt));
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				float difference;
				float percentage;
				if (rows % 2 == 0) {
					difference = mute * (distribution / 10.0f);
					percentage = mute * ((10 - distribution) / 10.0f);
				} else {
					percentage = mute * (distribution / 10.0f);
					difference = mute * ((10 - distribution) / 10.0f);
				}
				muteOddRows(percentage / (1 - lineArt), 0, rnd);
				muteOddRows(difference / lineArt, 1, rnd);
			} else if (fieldShape == 3) {
				// Muting follows long rows through piece rowOf3 (0 to 2) and its opposite piece
				// rowOf3 + 3, with the two rates on alternate rows.
				int maxDominance = 10 - (int)FMath.Floor(0.5f / mute * 10);	// LineArt mode Blocks no mute.
				if (maxDominance < 0) maxDominance = 0 /*incomplete cannot*/;
				int maxDistribution = maxDominance + 2;
				if (maxDistribution > 5) maxDistribution = 5;
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				float percentage = mute * (distribution / 10.0f);
				float difference = mute * ((10 - distribution) / 10.0f);
				if (rowOf3 < 0 || rowOf3 > 2) rowOf3 = rnd.Next(0, 3);
				muteOddLongRows(percentage / 0.5f, rowOf3, 0, rnd);
				muteOddLongRows(difference / 0.5f, rowOf3, 1, rnd);
			} else if (fieldShape == 4) {
				int maxDominance = 10 - (int)FMath.Floor(0.5f / mute * 10);	// LineArt mode Blocks no mute.
				if (maxDominance < 0) maxDominance = 0 /*incomplete cannot*/;
				int maxDistribution = maxDominance + 2;
				if (maxDistribution > 5) maxDistribution = 5;
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				float percentage = mute * (distribution / 10.0f);
				float difference = mute * ((10 - distribution) / 10.0f);
				// Pieces 0, 2 and 4 get one rate and pieces 1, 3 and 5 the other, each as a share
				// of half the field.
				muteOddPieces(percentage / 0.5f, 0, rnd);
				muteOddPieces(difference / 0.5f, 1, rnd);
			} else if (fieldShape == 5) {
				// Only rows 0 to rows-distribution-1 of all six pieces are muted, so the outer
				// distribution rings stay whole.
				int maxDominance = 1;
				int maxDistribution = rows / 2 + 1;
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				float cent = rows * rows;
				// Inner share of blocks. With rows 6 and distribution 2 it is 16/36 ≈ 0.444, so
				// mute 0.2 becomes a rate of 0.45 inside that area.
				float hol = (rows - distribution) * (rows - distribution) / cent;
				float percentage = mute / hol;
				if (percentage > 1.0f) percentage = 1.0f;
				hollowOddPieces(0, rows - distribution, percentage, 0, rnd);
				hollowOddPieces(0, rows - distribution, percentage, 1, rnd);
			} else if (fieldShape == 6) {
				int maxDominance = 10 - (int)FMath.Floor(0.5f / mute * 10);	// LineArt mode Blocks no mute.
				if (maxDominance < 0) maxDominance = 0 /*incomplete cannot*/;
				int maxDistribution = maxDominance + 2;
				if (maxDistribution > 5) maxDistribution = 5;
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				float percentage = mute * (distribution / 10.0f);
				float difference = mute * ((10 - distribution) / 10.0f);
				if (rowOf3 < 0 || rowOf3 > 5) rowOf3 = rnd.Next(0, 6);
				// Three consecutive pieces from rowOf3 get one rate and the opposite three get the
				// other, since muteHalf wraps indices mod 6.
				muteHalf(percentage / 0.5f, rowOf3, rnd);
				muteHalf(difference / 0.5f, rowOf3 + 3, rnd);
			} else if (fieldShape == 7) {
				int maxDominance = 10 - (int)FMath.Floor(0.5f / mute * 10);	// LineArt mode Blocks no mute.
				if (maxDominance < 0) maxDominance = 0 /*incomplete cannot*/;
				int maxDistribution = maxDominance + 2;
				if (maxDistribution > 5) maxDistribution = 5;
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				// The opposite half is muted only in its inner rows. scale reduces to
				// 0.5·hole/hollow, half the inner share, and the rate is capped at 1.
				float hollow = rows * rows;
				float hole = (rows - distribution) * (rows - distribution);
				float scale = 0.5f - 0.5f * (hollow - hole) / hollow;
				
				float percentage = mute * (distribution / 10.0f);
				float difference = mute * ((10 - distribution) / 10.0f) / scale;
				if (difference > 1.0f) difference = 1.0f;
				if (rowOf3 < 0 || rowOf3 > 5) rowOf3 = rnd.Next(0, 6);
				muteHalf(percentage / 0.5f, rowOf3, rnd);
				hollowHalf(0, rows - distribution, difference, rowOf3 + 3, rnd);
			} else if (fieldShape == 8) {
				int maxDominance = 10 - (int)FMath.Floor(0.5f / mute * 10);	// LineArt mode Blocks no mute.
				if (maxDominance < 0) maxDominance = 0 /*incomplete cannot*/;
				int maxDistribution = maxDominance + 2;
				if (maxDistribution > 5) maxDistribution = 5;
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				float percentage = mute * (distribution / 10.0f);
				float difference = mute * ((10 - distribution) / 10.0f);
				// The inner rows up to rows/2 give even pieces the percentage rate and odd pieces
				// the difference rate. The outer rows swap them, making a checker of pieces.
				hollowOddPieces(0, rows / 2 + 1, percentage / 0.5f, 0, rnd);
				hollowOddPieces(rows / 2 + 1, rows, percentage / 0.5f, 1, rnd);
				hollowOddPieces(0, rows / 2 + 1, difference / 0.5f, 1, rnd);
				hollowOddPieces(rows / 2 + 1, rows, difference / 0.5f, 0, rnd);
			} else if (fieldShape == 9) {
				// Only rows from distribution outward are muted. With rows 8, distribution is 3, 4
				// or 5; for 4, hol = 48/64 = 0.75, so mute 0.3 gives 0.4.
				int maxDominance = (rows - 1) / 2;
				int maxDistribution = rows - rows / 4;
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				float cent = rows * rows;
				float hol = (cent - distribution * distribution) / cent;
				float percentage = mute / hol;
				if (percentage > 1.0f) percentage = 1.0f;
				hollowOddPieces(distribution, rows, percentage, 0, rnd);
				hollowOddPieces(distribution, rows, percentage, 1, rnd);
			} else if (fieldShape == 10) {
				int maxDominance = 10 - (int)FMath.Floor(0.5f / mute * 10);	// LineArt mode Blocks no mute.
				if (maxDominance < 0) maxDominance = 0 /*incomplete cannot*/;
				int maxDistribution = maxDominance + 2;
				if (maxDistribution > 5) maxDistribution = 5;
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				float percentage = mute * (distribution / 10.0f);
				float difference = mute * ((10 - distribution) / 10.0f);
				// Each row gives even and odd pieces opposite rates, and the rates swap after
				// every row.
				float tmp = 0.0f;
				for (int i = 0; i < rows; i++) {
					hollowOddPieces(i, i + 1, percentage / 0.5f, 0, rnd);
					hollowOddPieces(i, i + 1, difference / 0.5f, 1, rnd);
					tmp = percentage;
					percentage = difference;
					difference = tmp;
				}
			} else {
				float lineArt = 1.0f / 6.0f;
				// Same split as shape 0, but it uses Ceiling, a floor of 0 and a cap of 10, so
				// more distributions pass unchanged.
				int maxDominance = 10 - (int)FMath.Ceiling(lineArt / mute * 10);	// LineArt mode Blocks no mute.
				if (maxDominance < 0) maxDominance = 0 /*incomplete cannot*/;
				int maxDistribution = maxDominance + 2;
				if (maxDistribution > 10) maxDistribution = 10;
				if (distribution < maxDominance || distribution > maxDistribution) distribution = rnd.Next(maxDominance, maxDistribution);
				
				float percentage = mute * (distribution / 10.0f);
				float percentageOf3 = mute * ((10 - distribution) / 10.0f);
				if (rowOf3 < 0 || rowOf3 > 5) rowOf3 = rnd.Next(0, 6);
				for (int i = 0; i < 6; i++) {
					if (i == rowOf3) mutePiece(percentageOf3 / lineArt, i, rnd);
					else mutePiece(percentage / (1 - lineArt), i, rnd);
				}
			}
            
            // Publishes the values actually used, which may have been randomised above.
            AppMain.distribution = distribution;
            AppMain.rowOf3 = rowOf3;
            
			// Muted blocks get all three positions set to zero, which collapses their triangle so
			// nothing is drawn.
			for (int i = 0; i < length; i++) {
				if (!block[i].collidable) buffer.SetVertices(0, new float[9] {0, 0, 0, 0, 0, 0, 0, 0, 0}, offset + (length - 1 - i) * 3, 0, 3);
			}
			
			// Counts only blocks left after muting, so destroyed starts at 0 and blmag at 50.
			beginning = remaining;
			// With rows 5 (speedblocks 200) and remaining 100, speed is spdBase·0.5.
			speed = spdBase * (1 - remaining / speedblocks);
			reachpixel = setReach();
        }
        
        /// <summary>
        /// b becomes paintBase, which is scaled by progress in paint and halved for neighbours. b2
        /// becomes paintBase0, the flat term used only for the block hit directly.
        /// </summary>
        public static void setPaintBase(float b, float b2) {
            blockObj.paintBase = b;
            blockObj.paintBase0 = b2;
        }
        
        /// <summary>
        /// Paints the hit block at full strength, then its two ring neighbours, and, when side is
        /// not 0, one neighbour in the adjacent ring. The neighbours use half of paintBase and
        /// score divided by permcd.
        /// </summary>
        public void paintBlocks(int index, Vector2 collision, int side, int color, long score, int permcd, int combo){
            
            int rank = 1;
            int calc = 0;
            int beforecalc = 0;
            // Finds the ring (rank = ring + 1) that holds index. calc ends at 6·rank² and
            // beforecalc at 6·(rank-1)². For index 10: rank 2, beforecalc 6, calc 24, xindex 18,
            // cindex 4.
            while ((calc = rank * rank * 6) - 1 < index) {
                rank ++;
                beforecalc = calc;
            }
            int xindex = calc - beforecalc;
            int cindex = index;
            if (rank > 1) cindex -= beforecalc;
            
            
            block[index].paint(paintBase0, paintBase, collision, side, color, score, combo);
            block[index].lastHitScore = combo;
            block[index].lastHitColor = color;
            float base2 = paintBase / 2; // paint base on divide 2
            
            // The next block in the same ring, wrapping at the ring's end. cindex 4 gives 11, and
            // cindex 17 wraps back to 6.
            int effecting = (cindex + 1) % xindex + beforecalc; // next hit
            if (block[effecting].collidable){
                block[effecting].paint(0, base2, collision, side, color, score / permcd, combo);	// penetration effects
                block[effecting].lastHitScore ++;
            }
            
            // The previous block in the ring. Adding xindex before the modulo keeps cindex 0 from
            // going negative; cindex 4 gives 9.
            effecting = (cindex + xindex - 1) % xindex + beforecalc; // before hit
            if (block[effecting].collidable){
                block[effecting].paint(0, base2, collision, side, color, score / permcd, combo);	// penetration effects
                block[effecting].lastHitScore ++;
            }
            
            if (side != 0) {
                // xsec is the piece size 2·rank-1, so seci is the piece and secp the position
                // inside it.
                int xsec = (rank - 1) * 2 + 1; // section count
                int seci = cindex / xsec; // section index
                int secp = cindex % xsec; // section position
                
                if (secp % 2 == 0){
                    // Even positions map into the next ring out: piece seci there starts at calc +
                    // seci·(2·rank+1), then secp + 1 is added. Index 9 (cindex 3, seci 1, secp 0)
                    // gives 24 + 5 + 1 = 30.
                    effecting = calc + seci * (rank * 2 + 1) + secp + 1;
                } else {
                    // Odd positions map into the ring inside, starting from that ring's piece
                    // seci. Index 10 (seci 1, secp 1) gives 6 - 5·1 + 0 = 1. Odd positions only
                    // occur when rank > 1.
                    effecting = beforecalc - (6 - seci) * ((rank - 2) * 2 + 1) + secp - 1;
                }
                
                // The outer neighbour of the last ring lies past length and is skipped.
                if (effecting < length && block[effecting].collidable){
                    block[effecting].paint(0, base2, collision, side, color, score / permcd, combo);	// penetration effects
                    block[effecting].lastHitScore ++;
                }
            }
        }
        
        /// <summary>
        /// A square test with strict bounds. With reachpixel 18, a block at (10, 10) reaches (27,
        /// -7), but not (28, 10).
        /// </summary>
        public bool reach(int i, int bx, int by) { // i is block index
            if (System.Math.Abs(block[i].x - bx) < reachpixel && System.Math.Abs(block[i].y - by) < reachpixel) return true;
            else return false;
        }
        
        /// <summary>
        /// Falls linearly from 50 to 0. Beginning 200 with remaining 50 gives 12.5.
        /// </summary>
        public float blmag() {
            return (50.0f / beginning) * remaining;
        }
        
        public int destroyed() {
            return (int)beginning - remaining;
        }
        
        /// <summary>
        /// Integer division: remaining 100 gives 18, 400 gives 15 and 1 gives 315. At 0 the result
        /// is 0, so reach then never succeeds.
        /// </summary>
        private static int setReach() {
            return remaining != 0 ? 15 + 300 / remaining : 0;
        }
        
        // row 0~	, even 0 or 1
        public void muteOddRows(float percentage, int even, System.Random rnd) {
        	// With rows 5, even 0 mutes rows 0, 2 and 4, and even 1 mutes rows 1 and 3.
        	int rowLimit = (rows + 1 - even) / 2;
        	for (int i = 0; i < rowLimit; i++) muteRow(percentage, i * 2 + even, rnd);
        }
        

        // index 0~
        public void muteOddLongRows(float percentage, int piece, int even, System.Random rnd) {
        	int rowLimit = (rows + 1 - even) / 2;
        	for (int i = 0; i < rowLimit; i++) muteLongRow(percentage, piece, i * 2 + even, rnd);
        	
        	// The second pass flips parity and uses the opposite piece p + 3, so the two pieces
        	// get interleaved row sets.
        	even = (even + 1) % 2;
        	rowLimit = (rows + 1 - even) / 2;
        	for (int i = 0; i < rowLimit; i++) muteLongRow(percentage, piece + 3, i * 2 + even, rnd);
        }
        
        /// <summary>
        /// Pieces even, even+2 and even+4, limited to rows start to end-1.
        /// </summary>
        public void hollowOddPieces(int start, int end, float percentage, int even, System.Random rnd) {
        	for (int i = 0; i < 3; i++) mutePiece(percentage, i * 2 + even, start, end, rnd);
        }
        
        public void muteOddPieces(float percentage, int even, System.Random rnd) {
        	for (int i = 0; i < 3; i++) mutePiece(percentage, i * 2 + even, rnd);
        }
        
        /// <summary>
        /// Three consecutive pieces wrapping mod 6, so start 4 gives 4, 5, 0 and start 8 gives 2,
        /// 3, 4.
        /// </summary>
        public void muteHalf(float percentage, int start, System.Random rnd) {
        	for (int i = 0; i < 3; i++) mutePiece(percentage, (start + i) % 6, rnd);
        }
        
        public void hollowHalf(int start, int end, float percentage, int first, System.Random rnd) {
        	for (int i = 0; i < 3; i++) mutePiece(percentage, (first + i) % 6, start, end, rnd);
        }
        
        // RandomMute All blocks with same percentage
        public void muteAll(float percentage, Random rnd) {	// 100パーセントミュートブロックしないようにしてね
            for (int p = 0; p < 6; p++) {
                for (int r = 0; r < rows; r++) mutePieceRow(percentage, p, r, rnd);
            }
        }
        
        // RandomMute Row
        public void muteRow(float percentage, int r, Random rnd) {
            for (int p = 0; p < 6; p++) mutePieceRow(percentage, p, r, rnd);
        }
        
        // RandomMute Piece
        public void mutePiece(float percentage, int p, Random rnd){
        	mutePiece(percentage, p, 0, rows, rnd);
        }
        
        public void mutePiece(float percentage, int p, int start, int end, Random rnd) {
            for (int r = start; r < end; r++) mutePieceRow(percentage, p, r, rnd);
        }
        
        /// <summary>
        /// Mutes a share of the n = 2r+1 blocks of piece p in ring r. Those blocks start at base0 =
        /// 6r² + n·p, so r 2 and p 1 give blocks 29 to 33.
        /// </summary>
        public void mutePieceRow(float percentage, int p, int r, Random rnd) {
            int n = r * 2 + 1;
            int base0 = r * r * 6 + n * p;
            if (percentage > 1.0f) percentage = 1.0f;
            if (n == 1) {
                // A lone triangle is muted by chance in tenths. Percentage 0.35 passes for draws 0
                // to 3, which is 40%.
                if (rnd.Next(0,10) < 10 * percentage) block[base0].mute();
            } else {	// more rows
                // Mutes round(n·percentage) blocks, so n 5 at 0.4 mutes 2. Each draw probes
                // forward, wrapping, to a block still collidable, so no block is counted twice.
                for (int i = 0; i < FMath.Round(n * percentage); i++) {
                    int j = rnd.Next(base0, base0 + n);
                    while(!block[j].collidable){
						// it mutes no more than n
                        j++;
                        if (j == base0 + n) j = base0;
                    }
                    block[j].mute();
                }
            }
        }
        
        /// <summary>
        /// Maps a flat index over concatenated segments to a block index. With lens {3,1,1,2,2}, j
        /// 4 skips 3 and then 1, landing at start[2] + 0.
        /// </summary>
        public int convert(int i, int[] len, int[] start) {
        	int j = 0;
        	while (i >= len[j]) {
        		i -= len[j];
        		j ++;
        	}
        	return start[j] + i;
        }
        
        /// <summary>
        /// Collects a run of segments starting from piece p of ring r and mutes
        /// round(total·percentage) of their blocks. The first segment is the whole piece in ring r;
        /// the others are short runs in ring r and each ring outward, near the ends of the
        /// neighbouring pieces p-1 and p+1.
        /// </summary>
        public void muteLongRow(float percentage, int p, int r, Random rnd) {
        	int segments = (rows - r) * 2;	// number of each segments
        	int[] lens = new int[1 + segments];
        	int[] start = new int[1 + segments];
        	lens[0] = r * 2 + 1;	// new rounds
        	start[0] = r * r * 6 + lens[0] * p;
        	// lens[3] onward are 2; lens[1] and lens[2] are the single adjoining blocks in ring r
        	// itself.
        	for (int i = 2; i < segments; i++) lens[i + 1] = 2;	// extend rounds
        	lens[1] = 1; lens[2] = 1;	// previous rounds
        	
        	for (int i = 0; i < segments / 2; i++) {
        		// Odd slots take a run ending at the tail of piece p-1 (mod 6) in ring r+i,
        		// shifted back by 2i-1 beyond ring r. Even slots take a run from the head of piece
        		// p+1, shifted forward by the same amount. For rows 3, r 1 and p 0, starts are
        		// {6,23,9,51,30} and total is 9.
        		start[1 + i * 2] = (r + i) * (r + i) * 6 + ((r + i) * 2 + 1) * ((p + 5) % 6) + (r + i) * 2 + 1 - lens[1 + i * 2];
        		if (i > 0) start[1 + i * 2] -= (i - 1) * 2 + 1;
        		start[2 + i * 2] = (r + i) * (r + i) * 6 + ((r + i) * 2 + 1) * ((p + 1) % 6);
        		if (i > 0) start[2 + i * 2] += (i - 1) * 2 + 1;
        	}
        	
        	int total = 0;
        	for (int i = 0; i < lens.Length; i++) total += lens[i];
        	
            // Random picks over the flat index, wrapping forward past already muted blocks before
            // converting to a block index.
            for (int i = 0; i < FMath.Round(total * percentage); i++) {
            	int j = rnd.Next(0, total);
            	int block;
            	while(!this.block[block = convert(j, lens, start)].collidable){
                    j = (j + 1) % total;
				}
				this.block[block].mute();
            }
        }
        
        /// <summary>
        /// With nothing left it returns a random point in -50 to 50 on each axis. Otherwise it
        /// returns the centroid of the lowest-index collidable block.
        /// </summary>
        public Vector2 blockPos(Random rnd) {
            if (remaining < 1) return new Vector2(rnd.Next(0, 101) - 50, rnd.Next(0, 101) - 50);
            else {
                int j = 0;
                while(!block[j].collidable) j++;
                return new Vector2(block[j].x, block[j].y);
            }
        }
        
        public void update(VertexBuffer buffer) {
        	// Items are only checked while ballObj.onfield is positive; colours are stepped every
        	// frame regardless.
        	bool onfield = ballObj.onfield > 0;
            for (int i = 0; i < length; i++) {
                if (block[i].collidable) {
                    // Each doStep sits left of ||, so it runs even when flag is already true.
                    // Swapping the operands would short-circuit and stop later channels from
                    // stepping.
                    bool flag = block[i].A.color.red.doStep();
                    float a = 1.0f;
                    flag = block[i].A.color.green.doStep() || flag;
                    flag = block[i].A.color.blue.doStep()  || flag;
                    flag = block[i].B.color.red.doStep()   || flag;
                    flag = block[i].B.color.green.doStep() || flag;
                    flag = block[i].B.color.blue.doStep()  || flag;
                    flag = block[i].C.color.red.doStep()   || flag;
                    flag = block[i].C.color.green.doStep() || flag;
                    flag = block[i].C.color.blue.doStep()  || flag;
                    if (onfield) {
						// 2方向以上残っているブロックを回収する用途
						int  base0 = 0;
						int  base1 = 0;
						float topTotal = 0.0f;
                    	float baseTotal = 0.5f;
                        // Each channel's val is summed over the three corners: below 0.5 counts as
                        // dark in base0, above 2.8 records the channel in base1, and anything
                        // between forces base0 to 3. base0 is exactly 2 only with two dark
                        // channels and one bright one; sums 0.1, 0.2 and 2.9 give base1 2.
                        if ((topTotal = block[i].A.color.red.val + block[i].B.color.red.val + block[i].C.color.red.val) < baseTotal) base0 ++;
                        else if (topTotal > 0.7f * 4) base1 = 0;
                        else base0 = 3;
                        if ((topTotal = block[i].A.color.green.val + block[i].B.color.green.val + block[i].C.color.green.val) < baseTotal) base0 ++;
                        else if (topTotal > 0.7f * 4) base1 = 1;
                        else base0 = 3;
                        if ((topTotal = block[i].A.color.blue.val + block[i].B.color.blue.val + block[i].C.color.blue.val) < baseTotal) base0 ++;
                        else if (topTotal > 0.7f * 4) base1 = 2;
                        else base0 = 3;
                        // The block becomes an item of colour base1, and its final upload uses
                        // random alpha.
                        if (base0 == 2) {
                        	turnItem(i, base1);
                            a = -1.0f;
                        }
                        
                    }
                    // While any channel is still moving, the new colours are uploaded. Once all
                    // have settled the block rotates instead (even indices counterclockwise),
                    // which sets new targets with time 20.
                    if (flag) setColorBuffer(buffer, i, a);
                    else block[i].rotate(i % 2 == 0);
                }
            }
        }
        
        /// <summary>
        /// Removes block i from play and spawns an item at its centroid. It updates the shared
        /// count, reach distance and field speed first.
        /// </summary>
        public void turnItem(int i, int c) {
			block[i].collidable = false;
			blockObj.remaining --;
            reachpixel = setReach();
            // The local speed below shadows this field, so the field is written through this.
            this.speed = spdBase * (1 - remaining / speedblocks);
            
			float altitude = alti / 3 * 2;
			// (A+B)/2 - C points from C to the middle of edge AB. Two thirds of the height along
			// it from C reaches the centroid, vH.
			Vector2 vA = block[i].B.pos - block[i].C.pos + (block[i].A.pos - block[i].B.pos) / 2;
			vA = vA.Normalize();
			Vector2 vH = block[i].C.pos + vA * altitude;
			long score = block[i].score; // get score from block
			// Speed gains 0.2 for each decimal digit of the block's score. Score 1234 at
			// difficulty 1 gives 0.9 + 0.8 = 1.7, and a nonzero menu adds a further 0.2 to 1.2.
			float speed = 0.7f + AppMain.difficulty * 0.2f; // default
			while (score > 0) {
				score /= 10;
				speed += 0.2f; // add
			}
			if (AppMain.menu != 0) speed += 0.2f * AppMain.rnd.Next(1, 7);
			// The velocity points from the origin through the centroid, away from the field's
			// centre.
			Vector2 clC = vH.Normalize() * speed;
			// Angle of the direction from the middle of edge AB toward C.
			float clF = FMath.Atan2(-vA.Y,-vA.X);
			//adding 0 score item at blocks start game
			if (AppMain.menu == 0 && block[i].score == 0) block[i].score = 1;
			AppMain.items.addItem(i, c, vH, clC, clF, altitude, block[i].score);
        }
        
        /// <summary>
        /// Whitens the two vertices of the hit edge, with vertices ordered A, B, C as uploaded.
        /// Side 0 lights A and C, side 1 lights A and B, and side 2 lights B and C.
        /// </summary>
        public void flash(int index, int side, VertexBuffer buffer) {
        	index = length - 1 - index;
        	if (side != 2) buffer.SetVertices(1, new float[] { 1, 1, 1, 1f }, offset + index * 3 + 0, 0, 1);
        	if (side != 0) buffer.SetVertices(1, new float[] { 1, 1, 1, 1f }, offset + index * 3 + 1, 0, 1);
        	if (side != 1) buffer.SetVertices(1, new float[] { 1, 1, 1, 1f }, offset + index * 3 + 2, 0, 1);
            AppMain.flashSkipBan = true;
        }
        
        /// <summary>
        /// Uploads the current val of all nine channels for block index, in the same reversed slot
        /// as its positions.
        /// </summary>
        public void setColorBuffer(VertexBuffer buffer, int index, float alpha) {
        	float[] alp = new float[3];
        	// A negative alpha gives each vertex its own random alpha from 0.20 to 0.79, since
        	// Next excludes 80.
        	if (alpha < 0) for (int i = 0; i < 3; i++) alp[i] = AppMain.rnd.Next(20, 80) / 100.0f;
        	else for (int i = 0; i < 3; i++) alp[i] = alpha;
        	buffer.SetVertices(1, new float[12] {
                block[index].A.color.red.val, block[index].A.color.green.val, block[index].A.color.blue.val, alp[0],
                block[index].B.color.red.val, block[index].B.color.green.val, block[index].B.color.blue.val, alp[1],
                block[index].C.color.red.val, block[index].C.color.green.val, block[index].C.color.blue.val, alp[2] },
                offset + (length - 1 - index) * 3, 0, 3);
        }
    }
}
