/*
 * Serializable tutorial goal with a display name and an optional text tag. DynamicPopup uses the
 * name when the tag is empty.
 */
using System;

using UnityEngine;

namespace JalroRen.Tutorials
{
    [Serializable]
    public class TutorialGoal
    {
        public string GetGoalName() {
          return goalName;
        }

        public string GetGoalTag() {
          return goalTag;
        }

        [SerializeField] string goalName = "";
        [SerializeField][Tooltip("Static text tag. If left empty will use the goal name.")] string goalTag = "";
    }
}
