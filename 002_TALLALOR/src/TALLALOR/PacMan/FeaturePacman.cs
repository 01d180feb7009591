/*
 * Extends FeatureMover for one maze piece. OnMove turns the piece toward its travel direction.
 * Near each 59-unit grid point, it hides the dot there and reports it to the shared PacmanFeature,
 * which also receives every trigger contact. Die plays a death animation and hides the piece after
 * one second. Chase mode sets speed to 13, and ending it sets speed to 11.
 */
using UnityEngine;
using System.Collections;

namespace TALLALOR.PacMan
{
	public class FeaturePacman : FeatureMover
	{
        public bool isSelected = false;
        public int dotsCollected = 0;
        /// <summary>
        /// Zero-based: OnInitRound shows the child named Number plus one, so id 0 reveals Number1.
        /// </summary>
        public int id;

        public void Die()
        {
            transform.GetChild(0).GetComponent<Animator>().Play("Die", 0, 0);
            target = transform.localPosition;
            alive = false;
            StartCoroutine(DelayedHide(1));
        }

        IEnumerator DelayedHide(float delay)
        {
            yield return new WaitForSeconds(delay);

            gameObject.SetActive(false);
        }

        public override void OnStartMoving(int round)
        {
            transform.FindChild("Glow").gameObject.SetActive(isSelected);

            base.OnStartMoving(round);

            transform.GetChild(0).GetComponent<Animator>().Play("Eat", 0, 0);
        }

        public override void OnInitRound(int round)
        {
            transform.FindChild("Number" + (id + 1)).gameObject.SetActive(true);

            base.OnInitRound(round);
        }

        public void BeginChase()
        {
            speed = 13f;
        }

        public void EndChase()
        {
            speed = 11f;
        }

        void OnTriggerEnter(Collider other)
        {
            PMComponent.GetInstance<PacmanFeature>(true, true).ProcessCollision(this, other.gameObject);
        }

        protected override void OnMove(Vector3 delta)
        {
            if (delta.x < 0)
            {
                transform.localEulerAngles = new Vector3(0, 0, 180);
            }
            else if (delta.x > 0)
            {
                transform.localEulerAngles = new Vector3(0, 0, 0);
            }

            // Vertical checks run after horizontal ones, so a diagonal delta such as (1, -1) ends
            // at 270 degrees.
            if (delta.y < 0)
            {
                transform.localEulerAngles = new Vector3(0, 0, 270);
            }
            else if (delta.y > 0)
            {
                transform.localEulerAngles = new Vector3(0, 0, 90);
            }

            // Example: local position (118.3, 59) gives y 2.005 and z 1. Both lie within 0.1 of a
            // whole number, so Dots/2/1 is checked.
            float y = transform.localPosition.x / 59;
            float z = transform.localPosition.y / 59;


            float deltaY = Mathf.Abs(y - Mathf.Round(y));
            float deltaZ = Mathf.Abs(z - Mathf.Round(z));
            if (deltaY < 0.1f && deltaZ < 0.1f)
            {
                Transform checkee = transform.parent.parent.FindChild("Dots").FindChild(Mathf.Round(y).ToString()).FindChild(Mathf.Round(z).ToString());
                // Deactivating the dot before reporting it means each dot is reported once,
                // because later frames on that point find it inactive.
                if (checkee.gameObject.activeSelf)
                {
                    checkee.gameObject.SetActive(false);
                    PMComponent.GetInstance<PacmanFeature>(true, true).ProcessCollision(this, checkee.gameObject);
                }
            }
        }
	}
}
