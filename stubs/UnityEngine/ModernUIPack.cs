// Stand-in for the modal window of Michsky's Modern UI Pack, a Unity asset that can't be had here.
// Opening the window writes its title and description to the console; its buttons are pressed by
// invoking onConfirm or onCancel.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Michsky.UI.ModernUIPack
{
    public class ModalWindowManager : MonoBehaviour
    {
        public string titleText;
        public string descriptionText;
        public Button confirmButton;
        public Button cancelButton;
        public UnityEvent onConfirm = new UnityEvent();
        public UnityEvent onCancel = new UnityEvent();
        public bool isOn;

        public void UpdateUI() { }

        public void OpenWindow()
        {
            isOn = true;
            Console.WriteLine($"[{titleText}] {descriptionText}");
        }

        public void CloseWindow() => isOn = false;
    }
}
