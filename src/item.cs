/*
 * Manages a fixed pool of spinning triangular items that drift across the field. Items are
 * collected when the ball touches them and purged when they shrink away or leave the screen.
 * addItem fills the first free slot; update moves each live item, tests it against the ball and
 * writes its triangle through setBuffer; purge collapses the triangle and frees the slot. update
 * and furthest stop scanning based on the static onscreen count, so it must match the number of
 * live slots.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace ralvevan { 
	
	public class itemObj {
		
		/// <summary>
		/// An index of -1 marks a free slot; otherwise index selects the item's triangle in the
		/// vertex buffer.
		/// </summary>
		public class itemType {
			public int index;
			public int color;
			public Vector2 pos;
			public Vector2 dir;
			public float angle;
			public float radius;
			public long score;
			public bool collected;
			
			public itemType(){
				index = -1;
			}
		}

		itemType[] item;
		int nofItems;
		public static int onscreen;
		int offset;
		int nofCollected;
		
		public itemObj(int o, int n){
			onscreen = 0;
			offset = o;
			nofItems = n;
			nofCollected = 0;
			item = new itemType[n];
			for(int i=0; i<n; i++)
				item[i] = new itemType();
		}
		
		public int collected(){
			return nofCollected;
		}
		
		public Vector2 pos(int i){
			return item[i].pos;
		}
		
		public int furthest(){
			
			int result = -1;
			int found = 0;
			float dist = 0;
			
			int max = onscreen;
			
			while(max>0){
				if(item[found].index>-1){
					float t = item[found].pos.LengthSquared();
					
					// The first live item away from the origin is taken whatever its distance.
					// After that, only a farther item within 144 units replaces it. Returns -1
					// when no item qualifies.
					if(t > dist && (result == -1 || t < 144*144)){
						dist = t;
						result = found;
					}
					max--;
				}
				found++;
			}
			
			return result;
			
		}
		
		public bool addItem(int ind, int c, Vector2 p, Vector2 d, float a, float r, long s) {
		
		    for (int i = 0; i < nofItems; i++) {
		    	if(item[i].index==-1){
		    		item[i].index = ind;
		    		item[i].color = c;
			        item[i].pos = p;
			        item[i].dir = d;
			        item[i].angle = a;
			        item[i].radius = r;
			        item[i].score = s;
			        item[i].collected = false;
			        onscreen++;
					// Sound 5 is panned from the item's position.
					soundObj.stereo(5, item[i].pos);
			        return true;
			    }
		    }
			
		    // False means every slot is in use, and the item is not added.
		    return false;
		}
		
		public void purge(int i, VertexBuffer buffer){
			
			// A zero radius puts all three vertices on pos, so the triangle draws as nothing.
			// setBuffer must run before index is cleared because it reads index.
			item[i].radius = 0;
            setBuffer(buffer, item[i].index, i);
	        item[i].index = -1;
			onscreen--;
          	
		}
		public void purgeAll(VertexBuffer buffer){
			
		    for (int i = 0; i < nofItems; i++) {
		    	if(item[i].index>=0)
		    		purge(i,buffer);
		    }
		    onscreen = 0;
		}

		public void yellowItem(int index){
			
			var b = AppMain.blocks.block[index];
			
			AppMain.bat.collected[b.A.color.getDominant()]++;
			AppMain.bat.collected[b.B.color.getDominant()]++;
			AppMain.bat.collected[b.C.color.getDominant()]++;
			
		}
		
		public void update(Vector2 pos, Vector2 angle, VertexBuffer buffer){
			// Counts down the live items so the loop can stop after the last one.
			int o = onscreen;
			
		    for (int i = 0; i < nofItems; i++) {
		    	if(item[i].index>=0){
		    		o--;
			        if (item[i].collected) {

			        	// Collected items shrink by 1 per frame while moving at full dir and
			        	// spinning twice as fast. Once the radius falls below 1 they are purged.
			        	item[i].radius--;
			        	item[i].pos = item[i].pos + item[i].dir;
			        	item[i].angle += 0.1f;
			        	item[i].angle %= FMath.PI*2;
			        	if(item[i].radius < 1){
			        		// completely disappear when collected...
			        		purge(i,buffer);
            			} else { 
			        		setBuffer(buffer, item[i].index, i);
			        	}
			        } else {
            			item[i].pos = item[i].pos + item[i].dir/2;
					
						item[i].angle += 0.05f;
						item[i].angle %= FMath.PI*2;
					
						// check to see if ball is touching
						Vector2 dis = item[i].pos - pos;
						// The hit distance is half the item radius plus how closely the direction
						// to the item lines up with angle.
						float dif = FMath.Abs(dis.Normalize().Dot(angle));
					
			          	if (dis.Length() < dif+(item[i].radius/2)) {        // ball hit item
         					AppMain.bat.powerUp(item[i].color, 1);
							if(AppMain.menu==0)
            					AppMain.display.score.addScore(item[i].score, item[i].color, item[i].color, item[i].pos);
            				
            				// A color of -1 instead credits the dominant colors of the three
            				// corners of the block at this item's index, via yellowItem.
            				if(item[i].color>-1) {
								soundObj.stereo(4, item[i].pos);
            					AppMain.bat.collected[item[i].color]++;
            				} else {
            					yellowItem(item[i].index);
            				}
            					
              				item[i].collected = true;
							nofCollected++;
							
				        } else if (item[i].index>=0 && (FMath.Abs(item[i].pos.X)>AppMain.nativeCenterW || FMath.Abs(item[i].pos.Y)>AppMain.nativeCenterH)) {
							// ball did not hit item, but avoided and missed it...
				            displayObj.scoreObj.missedScores += item[i].score;
				            purge(i, buffer);
				        } else {
							// ball did not hit item, just animate it 
				            setBuffer(buffer, item[i].index, i);
				        }
			        }
			        int t;
			        // Fires when the squared distance is within 1000 of 10000, roughly radius 95
			        // to 105. The integer division t/250 passes 0 to 3.
			        if( (t=(int)FMath.Abs(item[i].pos.LengthSquared()-10000f)) < 1000 )
						AppMain.wall.restore(item[i].color, item[i].pos, t/250);
					
					if(o==0)	// and quite the for-next once all items have been done...
						return;
		    		
		    	}
		    }
		}
		
		void setBuffer(VertexBuffer buffer, int index, int i) {
			
			// Buffer slots run in reverse of the item index: with 10 items, index 0 writes at
			// offset+27 to offset+29.
			index = nofItems-1-index;
			// Three vertices at angle, +120° and +240° around pos, at the item's radius.
			buffer.SetVertices( 0,
								(new float[] {
			            		item[i].pos.X + FMath.Cos(item[i].angle)*item[i].radius,
			            		item[i].pos.Y + FMath.Sin(item[i].angle)*item[i].radius,
			            		0,
						
			            		item[i].pos.X + FMath.Cos(item[i].angle+(FMath.PI*2/3))*item[i].radius,
			            		item[i].pos.Y + FMath.Sin(item[i].angle+(FMath.PI*2/3))*item[i].radius,
			            		0,
					
			            		item[i].pos.X + FMath.Cos(item[i].angle+(FMath.PI*4/3))*item[i].radius,
			            		item[i].pos.Y + FMath.Sin(item[i].angle+(FMath.PI*4/3))*item[i].radius,
			            		0})
							,offset+index*3
							,0
							,3
							);
			
		}
		
	}
	
}
