using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Действие миссии с заданной вероятностью
/// </summary>
public class ProbableMissionAction : MonoBehaviour {
    /// <summary>
    /// Повтор действия после успешного исполнения
    /// </summary>
    [SerializeField] private bool RepeatAfterSuccess=false;
    /// <summary>
    /// Вероятность успешного исполнения
    /// </summary>
    [SerializeField] [Range(0,1)] private float Probability=0.5f;
    /// <summary>
    /// Повтор действия после провала
    /// </summary>
    [SerializeField] private bool RepeatAfterFail=true;
    /// <summary>
    /// Результат исполнения. NaN - не исполнялось
    /// </summary>
    [SerializeField] private float Result=float.NaN;
    
    /// <summary>
    /// Действия при успехе
    /// </summary>
    public UnityEvent OnSuccess=new UnityEvent();
    /// <summary>
    /// Действия при провале
    /// </summary>
    public UnityEvent OnFail=new UnityEvent();
    
    /// <summary>
    /// Разрешение на начало действия
    /// </summary>
    private bool IsEnabled=true;

    /// <summary>
    /// Исполнение
    /// </summary>
    public void DoTest() {
        if(!IsEnabled) {
            return;
        }
        // The roll happens before the log so the logged Result is the value just drawn, except
        // when Probability is 0 and no roll is made.
        bool isSuccess=IsSuccess()
            ;
        Debug.LogFormat(
            "ProbableMissionAction.OnActionStarted result={0} probability={1} success={2}",Result,Probability,isSuccess);
        if(isSuccess) {
            OnSuccess.Invoke();
            // After an outcome, IsEnabled takes the repeat flag for that outcome, so with the
            // defaults a failed attempt stays enabled and a success does not.
            IsEnabled=RepeatAfterSuccess;
        }
        else {
            OnFail.Invoke();
            IsEnabled=RepeatAfterFail;
        }
    }

    /// <summary>
    /// Успешность исполнения
    /// </summary>
    private bool IsSuccess() {
        // With Probability 0 there is no roll, so the outcome is always failure and Result keeps
        // its previous value (NaN if never rolled).
        if(0<Probability) {
            float result=UnityEngine.Random.value;
            Result=result;
            // Random.value lies in [0,1] inclusive, so Probability 1 always succeeds. With 0.5, a
            // roll of 0.5 succeeds and 0.51 fails.
            return result<=Probability;
        }
        return false;
    }
}
