/*
 * Awake only builds an empty list of string pairs and keeps no reference to it.
 */
using Cinemachine;
using JalroRen.Player;
using PlayerController;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem.Users;

public class MainMenuInputInit : MonoBehaviour
{
    private void Awake()
    {
        new List<Pair<string, string>>();
    }
}
