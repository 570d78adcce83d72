/*
 * Draws a circular wall of radius 100 as one line segment per node. Each segment takes two
 * vertices starting at offset, plus a closing pair after the last node that repeats node 0. Each
 * node has animated red, green and blue values. Impacts push the ball's own channel up and the
 * other two down in a wave that spreads to the neighboring nodes. restore moves the channels back
 * toward 1. update steps the colors, marks a node dead when it drops near black, and rewrites
 * color vertices in runs of adjacent changed nodes.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace ralvevan
{
	public class wallObj
	{
		public wallNode[] nodes;
		
		private int offset;
		private int length;
		public bool broken;
		
		public class wallNode
		{
			public Vector2 pos;
			public bool alive = true;
			public animate red = new animate(1f, 1f, 0f, -1f, 0f, 1f);
			public animate green = new animate(1f, 1f, 0f, -1f, 0f, 1f);
			public animate blue = new animate(1f, 1f, 0f, -1f, 0f, 1f);
		}
		
		/// <summary>
		/// Node i sits at angle i/length of a full turn. For length 120, node 30 is at (0, 100).
		/// </summary>
		public wallObj(int o, int l, VertexBuffer buffer)
		{
			offset = o;
			length = l;
			nodes = new wallNode[l];
			for(int i=0; i<length; i++)
			{
				nodes[i] = new wallNode();
				float angle = (float)i/length * FMath.PI * 2f;
				nodes[i].pos = new Vector2 (FMath.Cos(angle) * 100, FMath.Sin(angle) * 100);
				buffer.SetVertices(0, makeWall(angle), offset + i*2, 0, 2);
			}
			buffer.SetVertices(0, makeWall(0), offset + length*2, 0, 2);
			setColorBuffer(buffer, 0, length);
		}
		
		/// <summary>
		/// Maps a direction to one of 120 slots, so it matches nodes only when the wall has 120 of
		/// them. For example, v=(0,1) gives angle PI/2 and slot 30, and angles near 2*PI round to
		/// 120 and then wrap to 0.
		/// </summary>
		private static int getIndex(Vector2 v)
		{
			float angle = FMath.Atan2(v.Y, v.X);
			if(angle < 0) angle += FMath.PI * 2;
			return ((int)(FMath.Round(120*(angle / FMath.PI / 2)) % 120));
		}
		
		public int alive(Vector2 v)
		{
			int index = getIndex(v);
			if(nodes[index].alive)
				return index;
			else
				return -1 ;
		}
		
		public static float[] makeWall(float angle)
		{
			return makeWall(angle, 99f, 101f);
		}
		
		public static float[] makeWall(float angle, float inner, float outer)
		{
			float[] wall = new float[6];
			wall[0] = FMath.Cos(angle) * inner;
			wall[1] = FMath.Sin(angle) * inner;
			wall[2] = 0;
			wall[3] = FMath.Cos(angle) * outer;
			wall[4] = FMath.Sin(angle) * outer;
			wall[5] = 0;
			return wall;
		}
		
		/// <summary>
		/// Starts n fading-to-black ramps spaced 120/n apart from w. With integer division, n=2 and
		/// w=0 gives ramps at 0 and 60, each 10 nodes wide.
		/// </summary>
		public void open(int n, int w)
		{
			for(int i=0; i<n; i++)
				setColor(0,0,0, w+120/n*i, 10/n+5, 0.01f);
		}
		
		/// <summary>
		/// Contiguous nodes whose color changed are batched into one setColorBuffer call. The run
		/// is flushed at an unchanged or dead node and after the loop.
		/// </summary>
		public void update(VertexBuffer buffer, Random rnd, bool flash)
		{
			int run=0;
			for(int i=0; i<length; i++)
			{
				if(!nodes[i].alive)
				{
					if(run>0)
						setColorBuffer(buffer, i-run, run);
					run = 0;
					continue;
				}
				bool r = nodes[i].red.doStep();
				bool g = nodes[i].green.doStep();
				bool b = nodes[i].blue.doStep();
				if(r || g || b)
				{
					// A node dies when one channel is exactly 0 and all three sum below 0.08. It
					// still counts in the run, so its alpha 0 is written this frame.
					if((nodes[i].red.val == 0 || nodes[i].green.val == 0 || nodes[i].blue.val == 0)
						&& nodes[i].red.val + nodes[i].green.val + nodes[i].blue.val < .08f)
					{
						nodes[i].alive = false;
						if(flash)
						{
							AppMain.center[0][0] = nodes[i].pos.X;
							AppMain.center[0][1] = nodes[i].pos.Y;
							AppMain.camera.setSpot(AppMain.center[0][0], AppMain.center[0][1], true);
							AppMain.maxL += 1;
							AppMain.camera.setMin(0, true);
						}
						soundObj.stereo(6, nodes[i].pos);
						this.broken = true;
					}
					else
						nodes[i].alive = true;
					run++;
				}
				else
				{
					if(run>0)
						setColorBuffer(buffer, i-run, run);
					run = 0;
				}
			}
			if(run>0)
				setColorBuffer(buffer, length-run, run);
		}
		
		/// <summary>
		/// Gives 2*count nodes from index the same target color, with steps rising then falling.
		/// For count 3 and step 0.01 the steps are .01, .02, .03, .03, .02, .01, so the middle
		/// nodes change fastest.
		/// </summary>
		public void setColor(float r, float g, float b, int index, int count, float step)
		{
			int i = index;
			for(; i<(index+count); i++)
			{
				nodes[i%length].red.setTarget(r);
				nodes[i%length].green.setTarget(g);
				nodes[i%length].blue.setTarget(b);
				
				nodes[i%length].red.setStep (step * (1+i-index));
				nodes[i%length].green.setStep (step * (1+i-index));
				nodes[i%length].blue.setStep (step * (1+i-index));
			}
			for(i = index+2*count-1; i>=index+count; i--)
			{
				nodes[i%length].red.setTarget(r);
				nodes[i%length].green.setTarget(g);
				nodes[i%length].blue.setTarget(b);
				
				nodes[i%length].red.setStep (step * (count*2-i+index));
				nodes[i%length].green.setStep (step * (count*2-i+index));
				nodes[i%length].blue.setStep (step * (count*2-i+index));
			}
		}
		
		/// <summary>
		/// The matching color's target moves a fifth of the way to 1, the others a tenth. For
		/// example, 0.5 becomes 0.6 or 0.55.
		/// </summary>
		public void restoreNode(int color, int index)
		{
			if(color == 0) nodes[index].red.setTarget(nodes[index].red.target + (1-nodes[index].red.target)/5);
			else nodes[index].red.setTarget(nodes[index].red.target + (1-nodes[index].red.target)/10);
			if(color == 1) nodes[index].green.setTarget(nodes[index].green.target + (1-nodes[index].green.target)/5);
			else nodes[index].green.setTarget(nodes[index].green.target + (1-nodes[index].green.target)/10);
			if(color == 2) nodes[index].blue.setTarget(nodes[index].blue.target + (1-nodes[index].blue.target)/5);
			else nodes[index].blue.setTarget(nodes[index].blue.target + (1-nodes[index].blue.target)/10);
		}
		
		/// <summary>
		/// Restores the node under v and count-1 neighbors on each side, wrapping around the ring.
		/// </summary>
		public void restore(int color, Vector2 v, int count)
		{
			int index = getIndex(v);
			restoreNode(color, index);
			for(int i=1; i<count; i++)
			{
				restoreNode(color, (index+i)%length);
				restoreNode(color, (index+length-i)%length);
			}
		}
		
		private void wave(animate node, float addsub, float steps)
		{
			wave(node, addsub, steps, false);
		}
		
		/// <summary>
		/// The amount is scaled by 1/256 and the step is sized to cover it in `steps` increments.
		/// subtract forces a decrease even for the ball's own channel.
		/// </summary>
		private void wave(animate node, float addsub, float steps, bool subtract)
		{
			addsub /= 256f;
			if(subtract && addsub > 0) addsub *= -1;
			node.setTarget(node.target + addsub);
			node.setStep(FMath.Abs(addsub) / steps);
		}
		
		/// <summary>
		/// The ball's channel gets +100/256 and the others -200/256 at the hit node. Neighbor i
		/// gets 1/(i+1) of that with steps sized for sp*i increments, so for i=1 the amounts are
		/// halved and sp is 8. A dead neighbor next to a node turns every change there into a
		/// decrease.
		/// </summary>
		public void impact(int ball, int index, int count, int spm)
		{
			float r = 1;
			float g = 1;
			float b = 1;
			float sub = 100f;
			if(ball == 0)
			{
				r = sub;
				b = -2f*sub;
				g = -2f*sub;
			}
			else if(ball == 1)
			{
				g = sub;
				r = -2f*sub;
				b = -2f*sub;
			}
			else if(ball == 2)
			{
				b = sub;
				g = -2f*sub;
				r = -2f*sub;
			}
			float sp = 8;
			bool cancel = !nodes[(index+1)%length].alive || !nodes[(index+length-1)%length].alive;
			wave(nodes[index].red, r, sp, cancel);
			wave(nodes[index].green, g, sp, cancel);
			wave(nodes[index].blue, b, sp, cancel);
			for(int i=1; i<count; i++)
			{
				int pos = (index+i)%length;
				int neg = (index+length-i)%length;
				
				if(nodes[pos].alive)
				{
					cancel = !nodes[(pos+1)%length].alive;
					wave(nodes[pos].red, r/(i+1), sp*i, cancel);
					wave(nodes[pos].green, g/(i+1), sp*i, cancel);
					wave(nodes[pos].blue, b/(i+1), sp*i, cancel);
				}
				if(nodes[neg].alive)
				{
					cancel = !nodes[(neg+length-1)%length].alive;
					wave(nodes[neg].red, r/(i+1), sp*i, cancel);
					wave(nodes[neg].green, g/(i+1), sp*i, cancel);
					wave(nodes[neg].blue, b/(i+1), sp*i, cancel);
				}
			}
		}
		
		/// <summary>
		/// Writes 8 floats per node (RGBA for both segment ends). Alpha is twice the channel sum
		/// capped at 1, e.g. a sum of 0.3 gives 0.6, and a dead node gets 0.
		/// </summary>
		public void setColorBuffer(VertexBuffer buffer, int index, int count)
		{
			float[] color = new float[count*8];
			for(int i=0; i<count; i++)
			{
				color[i*8+0] = nodes[i+index].red.val;
				color[i*8+1] = nodes[i+index].green.val;
				color[i*8+2] = nodes[i+index].blue.val;
				float a = 1.0f;
				if(nodes[i+index].alive)
				{
					a = (nodes[i+index].red.val + nodes[i+index].green.val + nodes[i+index].blue.val)*2;
					if(a>1) a=1;
				}
				else
					a = 0f;
				// Node 0's color is copied to the closing vertex pair, so the ring's seam matches.
				if(index == 0 && i==0)
				{
					buffer.SetVertices(1, new float[8] {nodes[0].red.val , nodes[0].green.val , nodes[0].blue.val , a,
											nodes[0].red.val , nodes[0].green.val , nodes[0].blue.val , a}, offset + length*2, 0, 2);
				}
				color[i*8+3] = a;
				color[i*8+4] = nodes[i+index].red.val;
				color[i*8+5] = nodes[i+index].green.val;
				color[i*8+6] = nodes[i+index].blue.val;
				color[i*8+7] = a;
			}
			buffer.SetVertices(1, color, offset + index*2, 0, 2*count);
		}
	}
}
