// The short example of the framework's window base (run with "windows"): a loading window with its
// slider, percent text, buttons under two parents and a list, on a canvas with JWindowManager.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zensator;

namespace Example
{
    public static class WindowsExample
    {
        public static void Run()
        {
            Engine.Reset();
            var canvas = new GameObject("Canvas");
            // The canvas stays inactive while the window and its parts are wired, and is switched
            // on just before the first frame.
            canvas.SetActive(false);
            canvas.AddComponent<JWindowManager>().PostCanvas = canvas.AddComponent<Canvas>();
            // The Ok selection below goes through EventSystem.current, which needs this component
            // on the canvas.
            canvas.AddComponent<EventSystem>();

            var window = GameScene.Go("LoadingWindow", canvas.transform).AddComponent<JWindow_Loading>();
            window.LoadingSlider = GameScene.Ui<Slider>("Slider", window.transform);
            window.LoadingPercent = GameScene.Ui<Text>("Percent", window.transform);
            // Four buttons sit in two pairs under separate parents, and the printouts after the
            // group calls show both pairs side by side.
            var top = GameScene.Go("TopButtons", window.transform).transform;
            var bottom = GameScene.Go("BottomButtons", window.transform).transform;
            var ok = GameScene.Ui<Button>("Ok", top);
            GameScene.Ui<Button>("Cancel", top);
            GameScene.Ui<Button>("Prev", bottom);
            GameScene.Ui<Button>("Next", bottom);
            var list = GameScene.Go("List", window.transform).transform;
            // The list item template sits under an inactive Prefabs object, so only the copies
            // added to the list appear.
            var itemPrefab = GameScene.Go("Item", GameScene.Go("Prefabs", canvas.transform, false).transform);
            itemPrefab.AddComponent<JListItem_base>();
            canvas.SetActive(true);
            Engine.Frame(Host.FrameTime);

            // Each button prints as its name plus "+" when interactable or "-" when not, for
            // example "Ok+ Cancel-".
            Func<string> buttons = () => string.Join(" ", window.GetComponentsInChildren<Button>().Select(b => b.name + (b.interactable ? "+" : "-")));

            window.SetProgress(0.456f);
            Console.WriteLine($"progress 0.456: slider {window.LoadingSlider.value}, text \"{window.LoadingPercent.text}\"");

            window.ButtonLock(() => Console.WriteLine("lock timed out: error action run"));
            Console.WriteLine("locked: " + buttons());
            // This waits 303 frames of 1/30 second, then the buttons are printed again.
            Host.Wait(10.1f);
            Console.WriteLine("after 10 s: " + buttons());

            // The lock returns an id that ButtonUnlock takes below, and its result is printed as
            // whether all locks are closed.
            long id = window.ButtonLock(60.0f);
            Console.WriteLine("locked again: " + buttons());
            Console.WriteLine($"unlock: all closed = {window.ButtonUnlock(id)}, " + buttons());

            EventSystem.current.SetSelectedGameObject(ok.gameObject);
            window.DisableGroupButton();
            Console.WriteLine("Ok's group disabled: " + buttons());
            window.EnableGroupButton();
            Console.WriteLine("group enabled: " + buttons());

            // Three items are added from the template and renamed "Item1" to "Item3" in order.
            for (int i = 0; i < 3; i++)
                JWindow_base.AddListItem<JListItem_base>(itemPrefab, list).name = "Item" + (i + 1);
            Console.WriteLine("list: " + string.Join(", ", JWindow_base.GetListItems<JListItem_base>(list).Select(item => item.name)));
            JWindow_base.RemoveListItem<JListItem_base>(list, item => item.name == "Item2");
            Engine.Frame(Host.FrameTime);
            Console.WriteLine("Item2 removed: " + string.Join(", ", JWindow_base.GetListItems<JListItem_base>(list).Select(item => item.name)));

            // The window is toggled twice, and each call's result is printed as the open state.
            Console.WriteLine($"toggle: open = {window.ToggleOpenClose()}");
            Console.WriteLine($"toggle: open = {window.ToggleOpenClose()}, percent \"{window.LoadingPercent.text}\"");
            window.Close();
            Console.WriteLine($"closed through JWindowManager: active = {window.gameObject.activeSelf}");
        }
    }
}
