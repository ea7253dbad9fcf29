using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Новый класс для модулей (генератор, коробка, шасси, моторы, и т.д.). Нужен для кастомизации типов повреждения в зависимости от нанесенного урона и его характера
/// </summary>
public class HelicopterModule : MonoBehaviour
{
    /// <summary>
    /// Массив закреплённых за модулем коллайдеров. Для расчета центра всех этих коллайдеров при повреждении будет высчитываться позиция столба дыма
    /// </summary>
    public List<Collider> colliders;

    /// <summary>
    /// Будет ли модуль при уничтожении какого угодно компонента генерить критический урон, или сугубо тот, который нанесен на построенный коллайдер
    /// </summary>
    public bool fullDamageFromCollider;

    /// <summary>
    /// который будет использоваться как сердцевина для посыла радиуса поражения. Вычисляется как локальное положение выбранного коллайдера относительно родителя
    /// </summary>
    public Vector3 relativeCenter;

    /// <summary>
    /// Radius used by the gizmo is only partialDamageRadius; fullDamageRadius is not read here.
    /// </summary>
    public float fullDamageRadius = 0.3f;
    public float partialDamageRadius = 1f;

    public HelicopterModuleType moduleType;

    /// <summary>
    /// Кэшированная переменная этого модуля. При сохранении всегда используется локальная координата!
    /// </summary>
    private Vector3 _colliderCenter;

    /// <summary>
    /// В конце удара это значение будет записано на хелпер родителя и будет обработано в зависимости от величины.
    /// </summary>
    private float _damage;

    /// <summary>
    /// Вычисляет локальную координату центра всех прикрепленных коллайдеров
    /// </summary>
    /// <returns>Локальную координату центра всех прикрепленных коллайдеров</returns>
    private Vector3 CalculateRelativeColliderCenter()
    {
        var center = Vector3.zero;

        if (colliders != null && colliders.Count > 0)
        {
            // подсчет средней координты
            foreach (var col in colliders)
            {
                // Bounds centers are in world space and are turned into this object's local space
                // before averaging.
                center += transform.InverseTransformPoint(col.bounds.center);
            }

            // среднее арифмитическое от получившейся точки
            center /= colliders.Count;
        }


        return center;
    }

    /// <summary>
    /// Мировая координата всех коллайдеров этого узла (центр)
    /// </summary>
    public Vector3 ColliderCenterWorld
    {
        get
        {
            // Zero marks the center as not yet calculated, so a real center of exactly zero is
            // recalculated on every read.
            if (_colliderCenter == Vector3.zero)
            {
                _colliderCenter = CalculateRelativeColliderCenter();
            }

            // Only the local center is cached, so the world point follows the module as it moves.
            return transform.TransformPoint(_colliderCenter);
        }
    }

    /// <summary>
    /// Относительная координата всех коллайдеров этого узла
    /// </summary>
    public Vector3 ColliderCenterRelative
    {
        get
        {
            if (_colliderCenter == Vector3.zero)
            {
                _colliderCenter = CalculateRelativeColliderCenter();
            }

            return _colliderCenter;
        }
    }
    
    /// <summary>
    /// Мировая координата радиуса поражения один к одному.
    /// </summary>
    public Vector3 ModuleHeartWorld => transform.TransformPoint(relativeCenter);

    /// <summary>
    /// Показывает, сколько урона было по столбу на этом модуле.
    /// </summary>
    public float Damage => _damage;

    public void AddDamage(float dam)
    {
        // Damage piles up until WipeDamage is called.
        _damage += dam;
    }

    public void WipeDamage()
    {
        _damage = 0;
    }

    public enum HelicopterModuleType
    {
        UNKNOWN,
        ENGINE,
        FUEL,
        HYDRAULICS,
        ROTOR,
        TAIL
    }

    /// <summary>
    /// Display gizmo in editor
    /// </summary>
    void OnDrawGizmosSelected()
    {
        // несколько отдельных кейсов исходя из fullDamageFromCollider
        if (!fullDamageFromCollider)
        {            
            Gizmos.color = Color.red;
            // один для создания точки прикрепления и радиуса поражения
            Gizmos.DrawWireSphere(transform.TransformPoint(relativeCenter), partialDamageRadius);

            if (colliders != null)
            {
                // другой для выделения всех присоединённых колайдеров
                Gizmos.color = Color.red;
                foreach (var col in colliders)
                {
                    Gizmos.DrawLine(transform.position, col.gameObject.transform.position);
                    Gizmos.DrawSphere(col.gameObject.transform.position, 0.3f);
                }
            }
        }
        else if (colliders != null)
        {
            // один для выделения всех присоединённых колайдеров
            Gizmos.color = Color.red;
            foreach (var col in colliders)
            {
                Gizmos.DrawLine(transform.position, col.gameObject.transform.position);
                Gizmos.DrawSphere(col.gameObject.transform.position, 0.3f);
            }
        }
    }
}
