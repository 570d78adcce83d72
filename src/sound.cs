/*
 * Plays positioned sound effects. Each file in soundName is loaded three times, and soundType
 * rotates through its three players so that up to three copies of one effect can overlap. stereo
 * and move turn a screen position into a pan, remapped by top when headphones is set. The
 * constructor fills the static FX table, so it must run before any static call.
 */
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core;

namespace ralvevan {
	public class soundObj {
		
		private class soundType {
			private const int simultaneous = 3;
			private Sound[] sound;
			private SoundPlayer[] soundPlayer;
			private int next;
			
			public soundType(string soundName){
				
				sound = new Sound[simultaneous];
				soundPlayer = new SoundPlayer[simultaneous];
				
				for(int i=0; i<simultaneous; i++){
					sound[i] = new Sound(soundName);
					soundPlayer[i] = sound[i].CreatePlayer();
				}
				
				next = 0;
				
			}
			
			public void play(float leftright, float vol, float pitch){
				
				// Advanced before playing, so the first play uses player 1. move later pans
				// whichever player started most recently.
				next = (next+1)%simultaneous;
				
				soundPlayer[next].PlaybackRate = pitch;
				soundPlayer[next].Pan = leftright;
				soundPlayer[next].Volume = vol;
				soundPlayer[next].Play();
				
			}
			
			public void move(float leftright){
				
				soundPlayer[next].Pan = leftright;
				
			}
			
			public void dispose(){
				
				for(int i=0; i<simultaneous; i++){
					soundPlayer[i].Dispose();
					sound[i].Dispose();
				}
				
			}
		}
		
		public soundObj(float hw, bool hp){
			
			halfWidth = hw;
			headphones = hp;
			
			// sp in stereo and move indexes this table in soundName order, so 4 is tsol.wav and 5
			// is travel.wav.
			FX = new soundType[soundName.Length];
			for(int i=0; i<soundName.Length; i++){
				FX[i] = new soundType(soundName[i]);
			}
			
		}
		
		static readonly string[] soundName = {
			"/Application/beep1.wav",
			"/Application/beep2.wav",
			"/Application/beep3.wav",
			"/Application/lost.wav",
			"/Application/tsol.wav",
			"/Application/travel.wav",
			"/Application/wallbreak.wav",
			"/Application/red.wav",
			"/Application/green.wav",
			"/Application/blue.wav",
			"/Application/bat.wav",
			"/Application/whoosh.wav"
		};
		
		static bool headphones;
		static int top;
		static float halfWidth;
		
		static soundType[] FX;
		
		public static void dispose(){
			
			for(int i=0; i<FX.Length; i++)
				FX[i].dispose();
			
		}
		
		public static void setTop(int t){
			
			top = t;
			
		}
		
		public static void setHP(bool hp){
			
			headphones = hp;
			
		}
		
		public static void move(int sp, Vector2 pos){
			
			float xFlip;	
			if(!headphones){
				xFlip = pos.X;
			} else {
				// upper screen is upside down
				if(displayObj.scoreObj.top%2==1){
					xFlip = -pos.Y;
				} else {
					xFlip = pos.X;
				}
				// bottom of screen is left towards the bottom
				if(displayObj.scoreObj.top>1)
					xFlip *= -1;
			}
			
			xFlip /= 200f;
			
			if(FMath.Abs(xFlip)>1f)
				xFlip = FMath.Sign(xFlip);
			
			FX[sp].move(xFlip);
		}
		
		public static void stereo(int sp, Vector2 pos){
			
			stereo(sp, pos, 1f, 1f);
		}
		
		public static void stereo(int sp, Vector2 pos, float vol, float pitch){
			
			float xFlip;
			
			if(!headphones){
				
				xFlip = pos.X;
			
			} else {
				// upper screen is upside down
				if(top%2==1){
					xFlip = -pos.Y;
				} else {
					xFlip = pos.X;
				}
				// bottom of screen is left towards the bottom
				if(top>1)
					xFlip *= -1;
				
			}
			
			// 200 units map to full pan, clamped to -1..1: x 100 gives 0.5, and x 300 gives 1.
			xFlip /= 200f;
			
			if(FMath.Abs(xFlip)>1f)
				xFlip = FMath.Sign(xFlip);
			
			FX[sp].play(xFlip, vol, pitch);
			
		}
		
		
	}
}
