using UnityEngine;

public class EngineExhaustController : MonoBehaviour
{
    /// <summary>
    /// Здесь мы просто выключаем объект с двигателем, поскольку логика выключения разработана на уровне деструкции
    /// </summary>
    public void DisableExhaust()
    {
        gameObject.SetActive(false);
    }
}
