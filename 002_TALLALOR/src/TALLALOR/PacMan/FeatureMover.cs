/*
 * Moves an object toward target by a fixed amount per physics step, clamping each axis on its own,
 * and asks PacmanFeature for the next waypoint when movement stops. Subclasses hook in through
 * OnMove, OnTargetReached, OnStartMoving and OnInitRound, and the controller writes target
 * directly to start or halt a mover.
 */
using UnityEngine;
namespace TALLALOR.PacMan
{
	[PMRegisterBaseAttribute(true)]
	public class FeatureMover : PMComponent
	{
		public float startDelay;
		public bool ignorePause;
		
		/// <summary>
		/// Scales the per-step move: at 2 with framesPerSecond 50, each fixed step covers
		/// 2·59/(50·4) = 0.59 units on every axis still off target.
		/// </summary>
		public float speed = 2;
		public bool alive = true;
		
		/// <summary>
		/// Kept apart from the transform so the delta handed to OnMove is exactly the step just
		/// applied.
		/// </summary>
		protected Vector3 currentPos;
		public Vector3 target;

        private bool moving;
		
		private PacmanFeature feature;
		
		// Use this for initialization
		void Start()
        {
            currentPos = transform.localPosition;
			target = currentPos;

			feature = PMComponent.GetInstance<PacmanFeature>(true);
		}
		
		
		void FixedUpdate()
		{
			//when game is paused, don't move (ignore this flag for moverpath)
			if(feature.paused && !ignorePause) return;

            bool wasMoving = moving;
			
			moving = false;

			//x velocity
			float maxMove = speed * 59 / (feature.framesPerSecond * 4);

			if(currentPos.x < target.x)
			{
				currentPos.x = Mathf.Min(target.x, currentPos.x + maxMove);
                moving = true;
            }
			else if(currentPos.x > target.x)
			{
				currentPos.x = Mathf.Max(target.x, currentPos.x - maxMove);
                moving = true;
            }
			
			//y velocity			
			if(currentPos.y < target.y)
			{
				currentPos.y = Mathf.Min(target.y, currentPos.y + maxMove);
                moving = true;
            }
			else if(currentPos.y > target.y)
			{
				currentPos.y = Mathf.Max(target.y, currentPos.y - maxMove);
                moving = true;
            }
			
			//move
			if(moving)
			{
				Vector3 delta = (currentPos - transform.localPosition);

				transform.localPosition = currentPos;
			
				OnMove(delta);
			}

            // Fires one step after the final move, because wasMoving must still be true; a target
            // equal to the current position never triggers it.
            if(wasMoving && !moving) OnTargetReached();
		}

		protected virtual void OnMove(Vector3 delta) {}

        protected virtual void OnTargetReached() { target = PMComponent.GetInstance<PacmanFeature>(true).GetNextTarget(this); }

        public virtual void OnStartMoving(int round) { }

        public virtual void OnInitRound(int round) { }
	}
}
