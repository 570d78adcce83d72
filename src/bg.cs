/*
 * Paints a coverage texture and builds a shaded background disc. setDot writes a colored pixel
 * into one of three 200x200 tiles and counts, per color and quadrant, how many distinct cells have
 * been painted; cornerColor, minSingle and minLite turn those counts into tints and a light level.
 * disc fills a vertex buffer with a center fan and concentric rings, vertsNof predicts its vertex
 * count, and renderDisc draws it from the ring lengths disc stored. update pulses three background
 * quads with triangle waves. All of this state is static, so every instance shares it.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;


namespace ralvevan {
	
	public class bgObj {
		
		// static screen constants
		static int max = (int)Math.Round(10000*(double)FMath.PI);
		static float maxQ = max/4f;
		/// <summary>
		/// One byte per cell of a 200x200 grid. Bits 1, 2 and 4 mark red, green and blue coverage.
		/// </summary>
		static byte[] cMap;     // this maps half a color space for nearest-to-center
		static int[] red;       // four values for the four quads
		static int[] green;
		static int[] blue;
		static int[] ringLengths;
		static int ringNof; // number of rings in ring cloud
		
		static float flar;
		static float flag;
		static float flab;
		
		
		public bgObj(Texture2D texture){
			
			cMap = new byte[40000];
			red = new int[4];
			green = new int[4];
			blue = new int[4];
			
			blankCanvas(texture);
			
		}
		
		public static float pulsate(int frame, int offset, int interval){
			// A triangle wave from 1 down to 0 and back over interval frames. With interval 300
			// and offset 0, frame 0 gives 1, frame 150 gives 0 and frame 300 gives 1 again.
			return FMath.Abs((((frame%interval+offset)%interval)-(interval/2f))/interval*2f);
		}
		public void update(int framesCalculated, int bgOffset, VertexBuffer sprites, bool fade) {
			
			if(fade){
				// When fading, each pulse drops by 1 per call instead of following the wave.
				flar--;
				flag--;
				flab--;
			} else {
				// Offsets of 100 and 200 put the three channels a third of a period apart.
				flar = pulsate(framesCalculated, 0, 300);
				flag = pulsate(framesCalculated, 100, 300);
				flab = pulsate(framesCalculated, 200, 300);
			}
			
			// update colors on concentric bgs
			sprites.SetVertices(2, AppMain.makeColor(flar, flar, flar, flar, 4), bgOffset+0, 0, 4);
			sprites.SetVertices(2, AppMain.makeColor(flag, flag, flag, flag, 4), bgOffset+4, 0, 4);
			sprites.SetVertices(2, AppMain.makeColor(flab, flab, flab, flab, 4), bgOffset+8, 0, 4);
			
		}
		
		public int disc(int offset, int len, int rings, VertexBuffer buffer){
			
			ringNof = rings;
			ringLengths = new int[rings];
			
			ringLengths[0] = len;		// center point is a ring of radius 0
			
			int totalLength = 0;
			
			float radius = 100f;
			float ringLen = radius/rings;
			
					// center dot
					buffer.SetVertices(0, new float[] {0,0,0}, offset+0, 0, 1);
					// Brightness grows with distance from the center: 128/255 at the center and
					// (100*127/100+128)/255 = 1 at radius 100.
					float color = 0x80/255f;
					buffer.SetVertices(1, AppMain.makeColor(color,color,color,1,1), offset, 0, 1);
					
					for(int i=1; i<ringLengths[0]; i++){
						
						float ang = ((float)i/ringLengths[0])*FMath.PI*2;
						float[] verts = wallObj.makeWall(ang, ringLen/2, 0);
						
						buffer.SetVertices(0, verts, offset+i, 0, 1);
						color = (new Vector2( verts[0], verts[1] ).Length()*127/radius+128)/255;
						buffer.SetVertices(1, AppMain.makeColor(color,color,color,1,1), offset+i, 0, 1);
						color = (new Vector2( verts[3], verts[4] ).Length()*127/radius+128)/255;
						buffer.SetVertices(1, AppMain.makeColor(color,color,color,1,1), offset+i+1, 0, 1);
						
					}
						
					offset += ringLengths[0];
					totalLength += ringLengths[0];
				
				// Only the first ring starts inside the fan's edge. Later rings start 1 unit below
				// their nominal inner radius so that neighbouring rings overlap.
				float ringLowerOffset = ringLen/2 - 1;
				
				for(int r=0; r<ringNof; r++){
					
					if(r > 0){
						ringLowerOffset = -1;
						// Ring r holds len*r vertex pairs, so outer rings are finer; ring 0 keeps
						// len.
						ringLengths[r] = len*r;
					}
					
					int quads = ringLengths[r]-1;
					
				
					// Runs quads+1 times, so the last pair lands at angle 2π and closes the strip.
					for(int i = 0; i<=quads; i++) {
						
						float ang = ((float)i/quads)*FMath.PI*2;
						float[] verts = wallObj.makeWall(ang, r*ringLen+ringLowerOffset, (r+1)*ringLen);
						
					
						buffer.SetVertices(0, verts, offset+i*2, 0, 2);
						color = (new Vector2( verts[0], verts[1] ).Length()*127/radius+128)/255;
						buffer.SetVertices(1, AppMain.makeColor(color,color,color,1,1), offset+i*2, 0, 1);
						color = (new Vector2( verts[3], verts[4] ).Length()*127/radius+128)/255;
						buffer.SetVertices(1, AppMain.makeColor(color,color,color,1,1), offset+i*2+1, 0, 1);
						
					}
					
					offset += ringLengths[r]*2;
					totalLength += ringLengths[r]*2;
				
				}
				
			// Equals len plus twice the sum of the ring lengths. For example, len 32 and rings 3
			// give 32 + 64 + 64 + 128 = 288, which is what vertsNof(32, 3) also returns.
			return totalLength;
		}
		/// <summary>
		/// disc must run first, because this walks the ringLengths and ringNof that disc stored and
		/// advances offset the same way.
		/// </summary>
		public void renderDisc(int offset, GraphicsContext graphics){
			
			graphics.DrawArrays(DrawMode.TriangleFan, offset, ringLengths[0]*2);
			offset += ringLengths[0];
			
				for(int r=0; r<ringNof; r++) {
					
					graphics.DrawArrays(DrawMode.TriangleStrip, offset, ringLengths[r]*2);
					offset += ringLengths[r]*2;
					
				}
				
		}
		
		public int vertsNof(int len, int rings) {
			
			int lenTot = len;
			int totals = 0;
			
			// len for the fan plus 2*len for ring 0; each later ring r adds 2*len*r.
			totals += lenTot*3;
			
				for(int r=1; r<rings; r++){
				
					lenTot = len*r-1;
					totals += (lenTot+1)*2;
				
			}
				
			return totals;
			
		}
		
		public void blankCanvas(Texture2D texture){
			
			for(int i=0; i<40000; i++)
				cMap[i] = 0;
			
			// One row of 200 RGBA pixels. Each iteration blanks row i in the tiles at (0,0),
			// (200,0) and (0,200).
			byte[] color = new byte[800];

			for(int i=0; i<800; i++)
				color[i] = 0;
			
			for(int i=0; i<200; i++){
				texture.SetPixels(0, color, 0,   i,   200, 1);
				texture.SetPixels(0, color, 200, i,   200, 1);
				texture.SetPixels(0, color, 0,   i+200, 200, 1);
			}
		      
			for(int i=0; i<4; i++) {
		          red[i] = green[i] = blue[i] = 0;
		      }
		    
		}
		
		public static void setDot(Vector2 pos, int color, byte cl, Texture2D texture){
			
			int x=0;
			int y=0;
			// Maps positions in -100..99 on each axis to a cell of the 200x200 grid.
			int index = 100 + (int)pos.X + (100 + (int)pos.Y)*200; 
			int quad = 0;
			
			if(pos.X > 0)
				quad++;
			if(pos.Y > 0)
				quad += 2;
			
			// After the swap, quad 0 is X≤0,Y≤0; 1 is X≤0,Y>0; 2 is X>0,Y≤0; and 3 has both
			// positive.
			if(quad==1)
				quad=2;
			else if(quad==2)
				quad=1;

			byte[] pixel = new byte[4];
			pixel[color] = cl;
			pixel[3] = 255;
			
		      switch(color) {
		      case 0: //ballReal |\\ real color, not lit thru
				pixel[1] = (byte)(flag*128);
				pixel[2] = (byte)(flab*128);
			  	// A cell counts toward its quadrant only the first time this color's bit is set in
			  	// it.
			  	if ( (cMap[index] & 1) != 1 ) { // red x 0x01
		            cMap[index] += 1;                // red x 0x01
		            red[quad]++;
	          	}
		        break;
		      case 1: //otherreal |\\ 
				x = 200;
				pixel[0] = (byte)(flar*128);
				pixel[2] = (byte)(flab*128);
			  	if ( (cMap[index] & 2) != 2 ) {
		            cMap[index] += 2;
		            green[quad]++;
	          	}
		        break;
		      case 2: //otherother??? |\\ next color...
				y = 200;
				pixel[1] = (byte)(flag*128);
				pixel[0] = (byte)(flar*128);
			  	if ( (cMap[index] & 4) != 4 ) {
		            cMap[index] += 4;
		            blue[quad]++;
	          	}
		        break;
		      }
				
			// Color 0 draws in the tile at (0,0), color 1 in the tile at (200,0) and color 2 in
			// the tile at (0,200).
			texture.SetPixels(0, pixel, 100 + (int)pos.X + x, 100 + (int)pos.Y + y, 1, 1);
			
			
		}
		
		public static float[] setColor(int color, byte cl){

			// Holds four copies of one RGBA color, one per vertex; the loop below fills the
			// copies.
			float[] colors = new float[16];
			colors[color] = (float)cl/255;
			colors[3] = 1;
		    switch(color) {
		      case 0: //ballReal |\\ real color, not lit thru
				colors[1] = flag/2;
				colors[2] = flab/2;
		        break;
		      case 1: //otherreal |\\ 
		        colors[0] = flar/2;
				colors[2] = flab/2;
		        break;
		      case 2: //otherother??? |\\ next color...
				colors[1] = flag/2;
		        colors[0] = flar/2;
		        break;
			}

			for(int i=1; i<4; i++){
			for(int j=0; j<4; j++)
				colors[i*4+j] = colors[j];
			}
			
			return colors;
			
		}

		public float[] cornerColor(int q, float alpha){
			
			float[] result = new float[4];
			
		    float r = red[q];
			float g = green[q];
			float b = blue[q];

			float t = r+g+b;
			
			// The floor of 600 keeps sparse quadrants from saturating. Example: red 600 with green
			// and blue 0 gives t 2400 and r = 0.25 + 600/7854 ≈ 0.326, so the result is about 0.83
			// red and 0.34 green and blue.
			if(t < 600)
				t = 600;
			
			t *= 4;
		    r = r/t + r/maxQ;
			g = g/t + g/maxQ;
			b = b/t + b/maxQ;

			result[0] = (0.5f) + r - (g+b)/2;
			result[1] = (0.5f) + g - (r+b)/2;
			result[2] = (0.5f) + b - (g+r)/2;
			result[3] = alpha;

			return result;

		}

		public float minSingle(int[] quads) {
			float result = 0;
			for(int i=0; i<4; i++) {
				result += quads[i]; 
			}
			// The fraction of the disc's area that this color has covered across all quadrants.
			return result/max;
		}

		/// <summary>
		/// When sl is set, returns the base 0.15 alone; otherwise each color's coverage is added,
		/// weighted by its current pulse.
		/// </summary>
		public float minLite(bool sl) {
			if(sl)
				return 0.15f;
			else
				return 0.15f + flar*minSingle(red)*1+ flag*minSingle(green)*1+ flab*minSingle(blue)*1;
		}
		
	}
}
