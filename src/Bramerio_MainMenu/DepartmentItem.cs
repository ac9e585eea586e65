using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Bramerio_MainMenu
{
    /// <summary>One department of the credits: its name and the names of the people in it.</summary>
    public class DepartmentItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI departmentNameText;
        [SerializeField] private TextMeshProUGUI namesText;

        public void SetDepartmentName(string departmentName)
        {
            departmentNameText.text = departmentName;
        }

        public void AddNames(List<string> names)
        {
            // Each call appends one name per line. The first call writes the names without a
            // leading newline.
            namesText.text = string.IsNullOrEmpty(namesText.text) ? string.Join("\n", names) : namesText.text + "\n" + string.Join("\n", names);
        }
    }
}
