/*
 * Holds whether a plane's fuel panel is open as an observable boolean, starting closed, which Open
 * and Close set directly.
 */
namespace JalroRen.Vehicles
{
   using UnityEngine;

   public class PlaneFuelPanel : MonoBehaviour
   {
      #region Public Properties

      public ObservableValue<bool> IsOpen { get; private set; } = new ObservableValue<bool>(false);

      #endregion

      #region Public Methods

      public void Open()
      {
         IsOpen.Value = true;
      }

      public void Close()
      {
         IsOpen.Value = false;
      }

      #endregion
   }
}
