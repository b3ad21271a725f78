// The game's start scene, made as Unity would load it: its objects with the fields the scene sets. Objects are made
// inactive, filled, then activated, so Awake sees its fields as Unity's scene loading would have them.
using System;
using System.Collections.Generic;
using System.Reflection;
using Belvinia;
using FenvaLin.Loaders;
using FenvaLin.Loaders.Behaviours;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StartScene
{
    public ModalManager Modals;
    public BelviniaControllerAttacher Attacher;
    public StartSceneLoader Loader;

    public static StartScene Create()
    {
        var scene = new StartScene();

        // ModalManager with the modals the start scene opens (hidden until opened)
        var modalManager = Inactive("ModalManager");
        scene.Modals = modalManager.AddComponent<ModalManager>();
        Modal<AbstractModalController>(scene.Modals, "MaintenancePopupModal");
        Modal<AbstractModalController>(scene.Modals, "MaintenanceSoonPopupModal");
        Modal<AbstractModalController>(scene.Modals, "UpdateRequiredPopupModal");
        Modal<AbstractModalController>(scene.Modals, "MergeModal");
        Modal<NoSpaceAvailableModalController>(scene.Modals, "NoSpaceAvailableModal").NeedSpaceLabel = Child<TextMeshProUGUI>(modalManager, "NeedSpaceLabel");
        var download = Modal<DownloadAssetsModalController>(scene.Modals, "DownloadAssetsModal");
        download.ProgressSlider = Child<Slider>(download.gameObject, "ProgressSlider");
        download.DownloadSizeLabel = Child<TextMeshProUGUI>(download.gameObject, "DownloadSizeLabel");
        download.buttonClose = Child<Button>(download.gameObject, "button_close");
        modalManager.SetActive(true);

        // The loader, enabled by the attacher once no maintenance or update stops the game
        var loaderObject = Inactive("StartSceneLoader");
        scene.Loader = loaderObject.AddComponent<StartSceneLoader>();
        var files = Child<FilesLoading>(loaderObject, "FilesLoading");
        files.groupDownloader = FileDownloaders(loaderObject);
        Set(scene.Loader, "beginLoadingAtStart", true);
        Set(scene.Loader, "loadingBehaviours", new List<LoadingBehaviour>
        {
            Behaviour<AccountLoading>(loaderObject, "ID_LOADING_STEP_LOGIN"),
            Named(files, "ID_LOADING_STEP_FILES"),
            Behaviour<StaticDataLoading>(loaderObject, "ID_LOADING_STEP_STATIC_DATA"),
            Behaviour<ItemDatabaseLoading>(loaderObject, "ID_LOADING_STEP_ITEMS"),
            Behaviour<PlayerLoading>(loaderObject, "ID_LOADING_STEP_PLAYER"),
            Behaviour<AdditionalStaticDataFromBundlesLoading>(loaderObject, "ID_LOADING_STEP_ADDITIONAL_DATA"),
        });
        scene.Loader.loginSceneLoader = SceneLoader("Login", "login-scene");
        scene.Loader.mainMenuSceneLoader = SceneLoader("MainMenu", "menu-scene");
        scene.Loader.LoadingProgressBar = Child<Slider>(loaderObject, "LoadingProgressBar");
        scene.Loader.progressText = Child<TextMeshProUGUI>(loaderObject, "progressText");
        scene.Loader.progressDescriptionText = Child<TextMeshProUGUI>(loaderObject, "progressDescriptionText");
        var serverError = Inactive("ServerErrorPopup");
        serverError.transform.SetParent(loaderObject.transform);
        scene.Loader.ServerErrorPopup = serverError.AddComponent<GenericInformationPopup>();
        Set(scene.Loader.ServerErrorPopup, "additionalTextLabel", Child<TextMeshProUGUI>(serverError, "additionalTextLabel"));
        scene.Loader.NoInternetPopup = Child<Transform>(loaderObject, "NoInternetPopup").gameObject;
        scene.Loader.NoInternetPopup.SetActive(false);
        scene.Loader.downloadPanel = Child<Transform>(loaderObject, "downloadPanel").gameObject;
        Set(scene.Loader, "downloadController", download);

        // The SDK bootstrap with its two prefabs; its Awake checks maintenance and then enables the loader
        var attacherObject = Inactive("BelviniaControllerAttacher");
        scene.Attacher = attacherObject.AddComponent<BelviniaControllerAttacher>();
        scene.Attacher.OldBelviniaControllerPrefab = Engine.NewPrefab("BelviniaController", typeof(Controller));
        scene.Attacher.NewBelviniaSDKPrefab = Engine.NewPrefab("BelviniaSDK", typeof(BelviniaSDK));
        scene.Attacher.GameObjectToEnable = loaderObject;
        attacherObject.SetActive(true);

        return scene;
    }

    // The start files: the start-files sheet names the spreadsheets, AI networks and asset bundles the others download
    static BelviniaFileGroupDownloader FileDownloaders(GameObject parent)
    {
        var sheets = Child<BelviniaSheetDownloader>(parent, "StaticDataDownloader");
        var encog = Child<BelviniaEncogDownloader>(parent, "EncogDataDownloader");
        var bundles = Child<BelviniaBundleDownloader>(parent, "AssetBundleDownloader");
        var startFiles = Child<BelviniaStartFilesSheetDownloader>(parent, "StartFilesDownloader");
        Set(startFiles, "filesToLoad", new List<string> { "fenvalin2017_static_start_files" });
        Set(startFiles, "StaticDataDownloader", sheets);
        Set(startFiles, "EncogDataDownloader", encog);
        Set(startFiles, "AssetBundleDownloader", bundles);

        var group = Child<BelviniaFileGroupDownloader>(parent, "FileGroupDownloader");
        Set(group, "downloaders", new List<BelviniaFileDownloader> { startFiles, sheets, encog, bundles });
        return group;
    }

    // A root object of the scene: its loading keeps it across the scene load (DontDestroyOnLoad), as only a root can be
    static BelviniaBundleSceneLoader SceneLoader(string sceneName, string bundleName)
    {
        var loader = new GameObject(sceneName + "SceneLoader").AddComponent<BelviniaBundleSceneLoader>();
        loader.SceneName = sceneName;
        loader.SceneAssetBundleName = bundleName;
        return loader;
    }

    static T Modal<T>(ModalManager manager, string name) where T : AbstractModalController
    {
        var modalObject = Inactive(name);
        modalObject.transform.SetParent(manager.transform);
        T modal = modalObject.AddComponent<T>();
        modal.bodyTextMesh = Child<TextMeshProUGUI>(modalObject, "body");
        manager.modalNames.Add(name);
        manager.modals.Add(modal);
        return modal;
    }

    static T Behaviour<T>(GameObject parent, string description) where T : LoadingBehaviour
    {
        return Named(Child<T>(parent, typeof(T).Name), description);
    }

    static T Named<T>(T behaviour, string description) where T : LoadingBehaviour
    {
        behaviour.LoadingProcessName = typeof(T).Name;
        behaviour.DisplayableDescriptionLocalizationID = description;
        return behaviour;
    }

    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // A [SerializeField] the scene sets on a non-public field
    static void Set(object target, string field, object value)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
