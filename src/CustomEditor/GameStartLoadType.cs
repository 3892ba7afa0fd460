/*
 * Mirrors the names of Unity's RuntimeInitializeLoadType values, and each member carries a Rename
 * attribute holding a Chinese description of its startup moment.
 */
namespace DranoBex.Runtime.CustomEditor
{
    public enum GameStartLoadType
    {
        [Rename("当第一个场景中的对象被加载到内存中且在调用 Awake 之后时会触发回调函数。")]
        AfterSceneLoad,
        [Rename("当第一个场景中的对象被加载到内存中时（但在调用 Awake 方法之前），会触发回调函数。")]
        BeforeSceneLoad,
        [Rename("当所有程序集都已加载完毕且预加载的资源已初始化完成时会调用回调函数。此时第一场景的对象尚未加载。")]
        AfterAssembliesLoaded,
        [Rename("在显示启动画面之前就调用了回调函数。此时第一场景中的对象尚未加载完成。")]
        BeforeSplashScreen,
        [Rename("在启动运行时环境时调用回调函数。在加载第一个场景之前被调用。")]
        SubsystemRegistration,
    }
}
