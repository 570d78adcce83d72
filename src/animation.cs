/*
 * Eases scalar values toward targets by a fixed step per call, optionally wrapping around a cyclic
 * range, and groups several such values into a camera. An animate is configured through its
 * setters, given a target with setTarget, then advanced by doStep once per frame. cameraObj.update
 * drives its seven animators that way and passes radius changes on to ballObj.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace ralvevan {
	/// <summary>
	/// A min or max of -1 means no limit. A cycle below zero selects linear mode; otherwise values
	/// wrap within min..max with period cycle.
	/// </summary>
	public class animate {
		
		public float val;
		public float target;
		public float step;
		public float min = -1;
		public float max = -1;
		private float cycle = -1;
		
		/// <summary>
		/// Direction of travel (-1, 0 or 1). Only setTarget sets it; doStep reuses it unchanged.
		/// </summary>
		private int sign;
		
		
		public animate(float v, float t, float s, float c, float n, float x){
			val = v;
			step = s;
			cycle = c;
			max = x;
			min = n;
			// setTarget runs last because it reads cycle, min and max to wrap or clamp the target
			// and to pick sign.
			setTarget(t);
		}
		
		public void setStep(float s){
			step = FMath.Abs(s);
		}
		
		public void setTime(float frames){
			// Uses the current target, so call it after setTarget. For example, val 0, target 30
			// and frames 10 give step 3.
			step = (FMath.Abs(target-val))/frames;
		}
		
		public void setCycle(float c){
			cycle = c;
		}
		
		public void setMaxMin(float x, float n){
			max = x;
			min = n;
		}
		
		public void setTarget(float t){
			
			float dis;
			
			// works from tested quadrant
			if(cycle>=0) {
				
				target = t;
				
				while(target<min)
					target+=cycle;
				while(target>max)
					target-=cycle;
				
				dis = target-val;
				int tempSign = FMath.Sign(dis);
				
				dis *= tempSign;
				
				// Goes the short way round. With cycle 360, min 0, max 360, val 10 and target 350,
				// dis is 340, which is over 180, so sign is -1 and val steps downward through the
				// wrap.
				if(dis>cycle/2)
					sign = -tempSign;
				else
					sign = tempSign;
				
			} else {
			// works from linear number...
				
				target = t;
				// With min set, the upper clamp applies only when max is 0 or more.
				if(min!=-1) {
					target = FMath.Max(min, target);
					if(max>=0)
						target = FMath.Min(max, target);
				} else if(max!=-1) {
					target = FMath.Min(max, target);
				}
				dis = target-val;
				sign = FMath.Sign(dis);
				
			}
		}
		
		public void stop(){
			target = val;	
		}
		
		public void jump(){
			
			val = target;
			
		}
		
		/// <summary>
		/// Returns false only when val already equals target; a step that snaps onto the target
		/// still returns true.
		/// </summary>
		public bool doStep(){
			
			float dis = target-val;
			
			if(dis==0)
				return false;
			
			dis = FMath.Abs(dis);
			
			if(cycle>=0){
				// In cyclic mode the remaining distance is measured the short way round, so the
				// snap test below still works across the wrap.
				if(dis>cycle/2)
					dis -= cycle;
				dis = FMath.Abs(dis);
			}
			
			if(dis<step){
				val = target;
			} else {
				val += sign*step;
			}
			
			// always here to check against cycling and this even works...
			if(cycle>=0){
				// A step past either end re-enters the range by one cycle.
				if(val < min)
					val+=cycle;
				if(val > max)
					val-=cycle;
			}
			
			return true;
			
		}
		
	}

	public class cameraObj {
		
		public animate x;
		public animate y;
		public animate spotX;
		public animate spotY;
		public animate rad;
		public animate min;
		public animate max;
		
		static float clipX;
		static float clipY;
		
		/// <summary>
		/// clipX and clipY are static, so every camera shares the values from the last constructor
		/// call.
		/// </summary>
		public cameraObj(float cx, float cy){
			
			clipX = cx;
			clipY = cy;
			
			x = new animate(0, 0, 1,-1, -1, -1);
			y = new animate(0, 0, 1,-1, -1, -1);

			spotX = new animate(0, 0, 8,-1, -100, 100);
			spotY = new animate(0, 0, 8,-1, -100, 100);
			
			rad = new animate(0.00f, 0.00f, 1, -1, -1, -1);
			
			// The setTarget limits clamp min to 0..1 and max to 1.2..10.
			min = new animate(1.0f, 1.0f, 0.01f, -1, 0, 1);
			max = new animate(1.0f, 1.0f, 0.01f, -1, 1.2f, 10f);
			
		}
		
		public void setPos(Vector2 pos){
			x.setTarget(pos.X);
			y.setTarget(pos.Y);
		}
		
		public void setSpot(float sx, float sy){
			setSpot(sx, sy, false);
		}
		
		public void setSpot(float sx, float sy, bool jump){
			
			spotX.setTarget(sx);
			spotY.setTarget(sy);
			
			if(jump){
				spotX.jump();
				spotY.jump();
			}
			
		}
		
		public void setMin(float m){
			setMin(m, false);
		}
		
		public void setMin(float m, bool sl){
			
			min.setTarget(m);

			if(sl)
				min.jump();
			
		}
		
		/// <summary>
		/// Raising max takes effect at once via jump, and lowering it below the current target
		/// eases down. A value between the target and the current value is ignored.
		/// </summary>
		public void setMax(float m){
			
			if(m>max.val) {
				max.setTarget(m);
				max.jump();
			} else if(m<max.target)
				max.setTarget(m);
			
		}
		
		public void setRadius(float r){
			rad.setTarget(r);
		}
		
		public void setSpeed(float s){
			
			x.setStep(s);
			y.setStep(s);
			
		}
		
		public void update(){
			
			// Position only advances while both targets lie inside the clip box. Spot, radius and
			// the zoom limits step regardless.
			if(FMath.Abs(x.target)<clipX && FMath.Abs(y.target)<clipY){
				x.doStep();
				y.doStep();
			}
			
			spotX.doStep();
			spotY.doStep();
			
			// ballObj is updated only on frames where the radius actually moved.
			if(rad.doStep())
				ballObj.setSqLitRadius(rad.val);
					
			min.doStep();
			max.doStep();
			
		}
		
	}
	
}
