using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.FenvaLin;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;
using static Selrolor.Tests.Sdk.SdkFixture;

// What the team tests stand on: a new player logged in against the server stand-in, with the game's static data and
// items loaded as the start scene's loaders load them, and the menu scene's objects as the scene holds them.
public static class TeamScene
{
    const BindingFlags AnyField = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static void Wait(Action<Action, Action<Exception>> call)
    {
        bool done = false;
        Exception error = null;
        call(() => done = true, ex => { error = ex; done = true; });
        Assert.True(Engine.RunUntil(() => done, 20000), "no answer");
        Assert.Null(error);
    }

    // The first team's slot and riders, as the profile template gives them with the other slots, the mechanic and
    // currencies.
    public static ItemsCollection StartingInventory()
    {
        return new ItemsCollection { { "TeamSlot_1", 1 }, { "I_Cyclist_1", 1 }, { "I_Cyclist_2", 1 }, { "I_Cyclist_3", 1 }, { "I_Cyclist_4", 1 }, { "I_Cyclist_5", 1 }, { "I_Cyclist_6", 1 } };
    }

    // A new account logged in, its profile made, the game's data loaded and the player's inventory holding these items
    // and exactly these coins and cash.
    public static void NewPlayer(SdkFixture server, ItemsCollection inventory, int soft = 5000, int hard = 100)
    {
        Engine.Reset();
        server.Configure();
        Engine.SetRoot(Path.Combine(Path.GetTempPath(), "team-tests-" + Guid.NewGuid().ToString("N")));
        var creator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
        Run(creator.CreateAccount());
        Registry.SessionProvider.LoginData = new EmailPasswordLoginData(Registry.ApplicationId, creator.EmailAddress, creator.Password);
        Run(Registry.SessionProvider.CreateSession());

        LoadSpreadsheets();
        // an engine reset ends a server-time request under way without clearing its flag; the game loads it afresh here
        typeof(ServerTime).GetField("isSynchronizing", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        ServerTime.InvalidateServerTime();
        GameDataManager.Instance.Load();

        BelviniaManager.ResourcesInitializer = null;
        Wait((ok, fail) => ItemDatabase.Instance.LoadItemDatabase(ok, fail));
        Wait((ok, fail) => BelviniaManager.Instance.CreateProfileFromTemplate(p => ok(), fail));
        Wait((ok, fail) => PlayerProfile.Instance.LoadPlayerProfile(ok, fail));
        Assert.True(Send(Registry.InventoryRequestFactory.PrepareRemoveFromInventoryRequest(PlayerProfile.Instance.GetProfile().Id, StartingInventory(), Guid.NewGuid().ToString())).Value); // the test gives its own
        Give(inventory);
        Give(new ItemsCollection { { "C_SOFT", (uint)soft }, { "C_HARD", (uint)hard } });
        ItemsCollection template = new ItemsCollection { { "C_SOFT", (uint)(PlayerInventory.Instance.SoftCurrencyAmount - soft) }, { "C_HARD", (uint)(PlayerInventory.Instance.HardCurrencyAmount - hard) } };
        Assert.True(Send(Registry.InventoryRequestFactory.PrepareRemoveFromInventoryRequest(PlayerProfile.Instance.GetProfile().Id, template, Guid.NewGuid().ToString())).Value);
        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        GameDataManager.Instance.LoadDynamicData();
        bool trainingLoaded = false;
        TrainingManager.Instance.Initialize(success => trainingLoaded = success);
        Assert.True(Engine.RunUntil(() => trainingLoaded && BikeManager.Instance.GetBikeSlotsStaticData().Count > 0 && ServerTime.IsUpdated, 20000), "training, bike data or server time not loaded");
    }

    // The spreadsheets of data/files as the start's file loading leaves them.
    public static void LoadSpreadsheets()
    {
        foreach (string file in Directory.GetFiles(Path.Combine(Root(), "data", "files"), "*.json"))
            DownloadedSpreadsheetData.SaveSpreadsheet(Path.GetFileNameWithoutExtension(file), Helpers.JSONUtility.DeserializeMany(System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(file))).ToList());
        DownloadedSpreadsheetData.SpreadsheetsLoaded = true;
    }

    // Items the server adds to the player's inventory (as a reward would), then the game reloads it.
    public static void Give(ItemsCollection items)
    {
        Assert.True(Send(Registry.InventoryRequestFactory.PrepareAddToInventoryRequest(PlayerProfile.Instance.GetProfile().Id, items, Guid.NewGuid().ToString())).Value);
        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
    }

    // The menu scene's managers: the modal manager holding these modals (hidden), and the screen manager with its objects.
    public static FENVALINScreenManager Menu(params Type[] modals)
    {
        var modalManager = new GameObject("ModalManager").AddComponent<ModalManager>();
        foreach (Type type in modals)
        {
            string name = type.Name.Replace("Controller", string.Empty);
            name = name.EndsWith("Modal") ? name : name + "Modal";
            modalManager.modalNames.Add(name);
            modalManager.modals.Add((AbstractModalController)Make(type, name, modalManager.transform));
        }
        var screenManager = Make<FENVALINScreenManager>("ScreenManager");
        ScreenManager.Instance = screenManager;
        return screenManager;
    }

    // A rider card as its prefab holds it (its colour sets, six per league).
    public static CyclistCardView Card()
    {
        var card = Make<CyclistCardView>("card");
        card.ListColorData = Enumerable.Range(0, 18).Select(i => new CyclistCardView.ColorData()).ToList();
        return card;
    }

    // A scene object as Unity loads it: the component, inactive, with the objects its serialized fields name made as
    // children a few levels deep (two of each array), its lists empty; screens, modals and managers are not children.
    public static T Make<T>(string name, Transform parent = null) where T : Component
    {
        return (T)Make(typeof(T), name, parent);
    }

    static Component Make(Type type, string name, Transform parent)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent);
        Component component = go.AddComponent(type);
        Fill(component, 3);
        return component;
    }

    static void Fill(Component target, int depth)
    {
        for (Type type = target.GetType(); depth > 0 && type.Assembly == typeof(CyclistCardView).Assembly; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(AnyField | BindingFlags.DeclaredOnly))
            {
                if (field.GetValue(target) != null || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false))) continue;
                Type t = field.FieldType;
                if (t == typeof(GameObject))
                    field.SetValue(target, Child(target, field.Name, null, 0));
                else if (t.IsArray && typeof(Component).IsAssignableFrom(t.GetElementType()))
                {
                    Array items = Array.CreateInstance(t.GetElementType(), 2);
                    for (int i = 0; i < 2; i++) items.SetValue(Child(target, field.Name + i, t.GetElementType(), depth - 1), i);
                    field.SetValue(target, items);
                }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(target, Activator.CreateInstance(t));
                else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Transform) && !typeof(ScreenManager).IsAssignableFrom(t) && !typeof(UIManager.IInteractiveElement).IsAssignableFrom(t))
                    field.SetValue(target, Child(target, field.Name, t, depth - 1));
            }
        }
    }

    static object Child(Component parent, string name, Type type, int depth)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        if (type == null) return go;
        Component component = go.GetComponent(type) ?? go.AddComponent(type);
        Fill(component, depth);
        return component;
    }

    public static void Set(object target, string field, object value)
    {
        FieldOf(target, field).SetValue(target, value);
    }

    // A menu screen as the scene holds it: its serialized objects made, its canvas and its animator.
    public static T Screen<T>(string name) where T : AbstractScreen
    {
        T screen = Make<T>(name);
        screen.gameObject.AddComponent<Canvas>();
        screen.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        return screen;
    }

    public static T Get<T>(object target, string field)
    {
        return (T)FieldOf(target, field).GetValue(target);
    }

    // The field as the scene sets it, declared on the target's class or one of its bases.
    static FieldInfo FieldOf(object target, string field)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, AnyField | BindingFlags.DeclaredOnly);
            if (info != null) return info;
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    // A non-public method that a card's click or the scene's wiring calls.
    public static void Call(object target, string method, params object[] args)
    {
        target.GetType().GetMethod(method, AnyField).Invoke(target, args);
    }
}
