/*
 * Drives a ghost that picks eye sprites from its movement direction and swaps between its normal
 * body and a blue frightened body. TurnBlue sets isBlue. TurnWhite and TurnNormal act only while
 * isBlue is set, and TurnNormal clears it. All three do nothing while isActive is false, and
 * OnStartMoving sets it true again. OnInitRound renames a round's jackpot child to "Jackpot",
 * which the "Jackpot/" lookups then find.
 */
using UnityEngine;

namespace TALLALOR.PacMan
{
    public class FeatureGhost : FeatureMover
    {
		public float defaultSpeed;
        public Sprite eyesUp;
        public Sprite eyesDown;
        public Sprite eyesLeft;
        public Sprite eyesRight;
        public SpriteRenderer eyesRenderer;
        public bool isActive = true;
        bool isBlue;

        protected override void OnMove(Vector3 delta)
        {
            if (delta.x < 0)
            {
                eyesRenderer.sprite = eyesLeft;
            }
            else if (delta.x > 0)
            {
                eyesRenderer.sprite = eyesRight;
            }
            // Vertical is checked after horizontal, so a diagonal delta such as (1, -1) ends on
            // eyesDown. A zero delta leaves the sprite unchanged.
            if (delta.y < 0)
            {
                eyesRenderer.sprite = eyesDown;
            }
            else if (delta.y > 0)
            {
                eyesRenderer.sprite = eyesUp;
            }
        }

        public void TurnBlue(string jackpot)
        {
            if (!isActive)
            {
                return;
            }
            isBlue = true;
			speed = 4.5f;
            transform.FindChild("BlueBody").gameObject.SetActive(true);
            transform.FindChild("Body").gameObject.SetActive(false);
            transform.FindChild("Eyes").gameObject.SetActive(false);
            // The jackpot argument names a child under the renamed "Jackpot" object, so the lookup
            // depends on OnInitRound having run.
            transform.FindChild("Jackpot/" + jackpot).gameObject.SetActive(true);
        }

        public void TurnWhite()
        {
            // TurnWhite leaves isBlue set, so a later TurnNormal still restores the normal body.
            if (!isActive || !isBlue)
            {
                return;
            }
			speed = 4.5f;
            transform.FindChild("BlueBody").gameObject.SetActive(true);
			transform.FindChild("BlueBody").GetComponent<Animator>().Play("WhiteBody");
            transform.FindChild("Body").gameObject.SetActive(false);
            transform.FindChild("Eyes").gameObject.SetActive(false);
        }

        public void TurnNormal(string jackpot)
        {
            if (!isActive || !isBlue)
            {
                return;
            }
            isBlue = false;
			speed = defaultSpeed;
            transform.FindChild("BlueBody").gameObject.SetActive(false);
            transform.FindChild("Body").gameObject.SetActive(true);
            transform.FindChild("Eyes").gameObject.SetActive(true);
            var prize = transform.FindChild("Jackpot/" + jackpot);
            if (prize)
            {
                prize.gameObject.SetActive(false);
            }
        }

        public override void OnStartMoving(int round)
        {
            isActive = true;
            // While still blue, Body and Eyes stay hidden.
            if (!isBlue)
            {
                transform.FindChild("Body").gameObject.SetActive(true);
                transform.FindChild("Eyes").gameObject.SetActive(true);
            }
            base.OnStartMoving(round);
        }

        public override void OnInitRound(int round)
        {
            // For example, round 2 looks for "Jackpot2" and falls back to "Jackpot0" when that
            // child is absent.
            var jackpot = transform.FindChild("Jackpot" + round);
            if (!jackpot)
            {
                jackpot = transform.FindChild("Jackpot0");
            }
            if (jackpot)
            {
                jackpot.gameObject.name = "Jackpot";
            }
            base.OnInitRound(round);
        }
    }
}
