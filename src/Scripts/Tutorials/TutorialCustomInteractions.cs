/*
 * Maps interaction types to the GameObjects a tutorial stage listens to. The custom-type overload
 * has no mapped cases and returns null for every value. The plane overload asks the plane of
 * operation operationID for its tutorial interactions of the given type.
 */
namespace JalroRen.Tutorials {

    using JalroRen.Scenarios;
    using UnityEngine;

    public class TutorialCustomInteractions {

        public enum CustomInteractionType {
            None,
            PlaneInteraction,
        }

        public static GameObject[] GetInteractions(CustomInteractionType type, int operationID) {
            
            switch (type) {
                default: return null;
            }
        }

        public static GameObject[] GetInteractions(TutorialInteractions.PlaneInteractionType type, int operationID) {
            return ScenarioSystem.operations[operationID].Plane.GetTutorialInteractions().GetInteraction(type);
        }
    }
}
