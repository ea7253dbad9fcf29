/*
 * Holds a helicopter's tunable flight parameters, shown in the Unity inspector, and adds them to
 * the fields it inherits. Two getters scale speeds and inertia values when cargo is carried. ToCSV
 * writes every parameter, inherited ones included, as one comma-separated line in a fixed order.
 * FromCSV reads such a line back in that same order, using csvIndex as a cursor that flo advances,
 * so the two methods must list the fields identically.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

public class NewFlightPerf : FlightPerformance
{
    [Header("Диаметр ротора (для тандемных - примерный)")]
    public float rotorDiameter = 10f;

    /// <summary>
    /// A Header with no field right after it stacks onto the next field, so this section title
    /// appears above the "forward speed" label on forwardSpeedMax.
    /// </summary>
    [Header("МАКСИМАЛЬНЫЕ СКОРОСТИ")]

    [Header("Максимальная скорость вперед")]
    public float forwardSpeedMax = 56f;
    [Header("Максимальная скорость назад")]
    public float backwardSpeedMax = 26f;
    [Header("Максимальная скорость вверх")]
    public float upwardSpeedMax = 8f;
    [Header("Максимальная скорость вниз")]
    public float downwardSpeedMax = 5f;
    
    [Header("РОТОР УСКОРЕНИЕ/ТОРМОЖЕНИЕ")]

    [Header("Ускорение ротором вперед")]
    public float rotorForwardAcceleration = 10f;
    [Header("Ускорение ротором назад")]
    public float rotorBackwardAcceleration = 6f;
    [Header("Ускорение ротором вверх")]
    public float rotorUpwardAcceleration = 10f;
    [Header("Ускорение ротором вниз")]
    public float rotorDownwardAcceleration = 6f;
    [Header("Торможение по вертикали")]
    public float rotorVerticalDecceleration = 3f;
    [Header("Торможение по горизонтали при отсутствии ускорения вперед")]
    public float rotorHorizontalDecceleration = 3f;

    [Header("ИНЕРЦИЯ ПОЛЕТА ВПЕРЕД")]
    [Header("Инерция: угасание при свободном полете")]
    public float inertiaDecrease = 2f;
    [Header("Инерция: угасание инерции если нажато вперед")]
    public float inertiaDecreaseAngle = 2f;
    [Header("Инерция: дополнительное угасание при стрейфе вправо-влево")]
    public float inertiaDecreaseRotor = 2f;

    [Header("Качество перехода инерции в полет вперед (свободный полет)")]
    public float inertiaRedistributionFree = 30f;
    [Header("Качество перехода инерции в полет вперед (если нажато вперед)")]
    public float inertiaRedistributionRotor = 70f;
    [Header("Качество перехода инерции в полет вперед (если нажато вправо-влево, но не вперед)")]
    public float inertiaRedistributionStrafe = 10f;

    [Header("Потеря максимальной скорости при перевозке груза")]
    public float cargoSpeedDropPercent = 0f;
    [Header("Увеличение инерции при перевозке груза")]
    public float cargoInertiaIncreasePercent = 0f;

    [Header("НАКЛОН ВПЕРЕД ИЛИ НАЗАД")]

    [Header("Угол наклона вниз, после которого вертолет разгоняется вперед")]
    public float angleTangageForward = 8f;
    [Header("Угол наклона вверх, после которого вертолет разгоняется назад")]
    public float angleTangageBackward = 6f;
    [Header("Ускорение вперед при максимальном наклоне вниз - м/с")]
    public float tangageForwardAcceleration = 5f;
    [Header("Ускорение назад при максимальном наклоне вверх - м/с")]
    public float tangageBackwardAcceleration = 5f;

    [Header("Угол наклона вниз, после которого теряется подъемная сила")]
    public float angleTangageDownSlip = 10f;
    [Header("Угол наклона вверх, после которого теряется подъемная сила")]
    public float angleTangageUpSlip = 10f;
    [Header("Ускорение вниз при максимальном наклоне вниз - м/с")]
    public float tangageDownAcceleration = 4f;
    [Header("Ускорение вниз при максимальном наклоне вверх - м/с")]
    public float tangageDownAccelerationBackward = 1.6f;

    [Header("Максимальная скорость вниз при максимальном наклоне вниз или вверх")]
    public float tangageDownSpeedMax = 15f;

    [Header("Минимальная скорость по курсу, необходимая для появления доп подъемной силы")]
    [Header("ПОДЪЕМНАЯ СИЛА АЭРОДИНАМИЧЕСКАЯ")]
    public float tangageAdditionalVerticalMinimalSpeed = 7f;
    [Header("Минимальный угол вверх для создания доп подъемной силы")]
    public float tangageAdditionalVerticalAngle = 3f;
    [Header("Максимальнаягая потеря горизонтальной скорости в секунду")]
    public float tangageAdditionalVerticalLoss = 15f;
    [Header("Максимальное дополнительное ускорение вертикальное")]
    public float tangageAdditionalVerticalAcceleration = 15f;
    [Header("Дополнительный предел вертикальной скорости")]
    public float tangageAdditionalVerticalMax = 7f;


    [Header("УГЛЫ НАКЛОНА ВЕРТОЛЕТА")]
    
    [Header("Максимальный наклон вниз")]
    public float tangageAngleDown = 45f;
    [Header("Идеальный наклон вниз - максимальная скорость")]
    public float tangageAngleIdeal = 17f;
    [Header("Процент скоростни отнимаемый за каждый угол отклонения от идеального")]
    public float tangageAngleSpeedDrop = 1.3f;
    
    [Header("Максимальный наклон вверх")]
    public float tangageAngleUp = 20f;

    /// <summary>
    /// Read position in the split array during FromCSV; it starts at 1 because element 0 holds
    /// health, and each flo call moves it forward one step.
    /// </summary>
    private int csvIndex;


    /// <summary>
    /// Cargo lowers the value by cargoSpeedDropPercent of itself, floored at 10. With base 56 and 20
    /// percent: 56 - 11.2 = 44.8; with base 12 and 50 percent, 6 is raised to 10. Without cargo the
    /// base is only clamped to at least 10.
    /// </summary>
    public float GetSpeed( float baseValue , bool cargo )
    {
        // A drop of 100 percent or more gives zero or less, and the floor still returns 10.
        return Mathf.Max( baseValue - ( cargo ? cargoSpeedDropPercent * baseValue / 100 : 0 ) , 10);
    }

    /// <summary>
    /// Cargo lowers the value by cargoInertiaIncreasePercent of itself; the floor is 0.5, so decay never drops below that.
    /// With base 2 and 25 percent: 2 - 0.5 = 1.5.
    /// </summary>
    public float GetInertiaDecrease(float baseValue, bool cargo)
    {
        return Mathf.Max(baseValue - (cargo ? cargoInertiaIncreasePercent * baseValue / 100 : 0), 0.5f);
    }

    /// <summary>
    /// Applies the same cargo reduction as GetInertiaDecrease but floors at 0 instead of 0.5. With
    /// base 70 and 25 percent: 70 - 17.5 = 52.5; with 150 percent the result -35 becomes 0.
    /// </summary>
    public float GetInertiaRedistribution(float baseValue, bool cargo)
    {
        return Mathf.Max(baseValue - (cargo ? cargoInertiaIncreasePercent * baseValue / 100 : 0), 0);
    }

    /// <summary>
    /// Produces 59 values in total, health plus 58 floats, with no header row and no trailing
    /// comma. FromCSV depends on this exact order and count.
    /// </summary>
    public string ToCSV()
    {
        CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        var csv = string.Empty;

        // Health comes first and is the only value that FromCSV parses as an int.
        csv += health + ",";
        csv += defaultTangage + ",";
        csv += tangageRotationSpeed + ",";
        csv += rotorDiameter + ",";
        csv += forwardSpeedMax + ",";
        csv += backwardSpeedMax + ",";
        csv += upwardSpeedMax + ",";
        csv += downwardSpeedMax + ",";
        csv += rotorForwardAcceleration + ",";
        csv += rotorBackwardAcceleration + ",";
        csv += rotorUpwardAcceleration + ",";
        csv += rotorDownwardAcceleration + ",";
        csv += rotorVerticalDecceleration + ",";
        csv += rotorHorizontalDecceleration + ",";
        csv += inertiaDecrease + ",";
        csv += inertiaDecreaseAngle + ",";
        csv += inertiaDecreaseRotor + ",";
        csv += inertiaRedistributionFree + ",";
        csv += inertiaRedistributionRotor + ",";
        csv += inertiaRedistributionStrafe + ",";
        csv += cargoSpeedDropPercent + ",";
        csv += cargoInertiaIncreasePercent + ",";
        csv += angleTangageForward + ",";
        csv += angleTangageBackward + ",";
        csv += tangageForwardAcceleration + ",";
        csv += tangageBackwardAcceleration + ",";
        csv += angleTangageDownSlip + ",";
        csv += angleTangageUpSlip + ",";
        csv += tangageDownAcceleration + ",";
        csv += tangageDownAccelerationBackward + ",";
        csv += tangageDownSpeedMax + ",";
        csv += tangageAdditionalVerticalMinimalSpeed + ",";
        csv += tangageAdditionalVerticalAngle + ",";
        csv += tangageAdditionalVerticalLoss + ",";
        csv += tangageAdditionalVerticalAcceleration + ",";
        csv += tangageAdditionalVerticalMax + ",";
        csv += tangageAngleDown + ",";
        csv += tangageAngleIdeal + ",";
        csv += tangageAngleSpeedDrop + ",";
        csv += tangageAngleUp + ",";
        csv += strafeAcceleration + ",";
        csv += strafeMaxSpeed + ",";
        csv += strafeMaxTilt + ",";
        csv += strafeTiltAcceleration + ",";
        csv += strafeTiltAccelerationCoef + ",";
        csv += strafeSpeedBorder + ",";
        csv += strafeAccelerationStatic + ",";
        csv += strafeMaxSpeedStatic + ",";
        csv += strafeMaxTiltStatic + ",";
        csv += strafeTiltAccelerationStatic + ",";
        csv += strafeTiltAccelerationCoefStatic + ",";
        csv += yawSpeedFull + ",";
        csv += yawSpeedMin + ",";
        csv += yawTilt + ",";
        csv += yawTiltAddWhenMaxSpeed + ",";
        csv += yawTiltAcceleration + ",";
        csv += yawTiltDecceleration + ",";
        csv += yawTiltAdditional + ",";
        // The last value has no comma after it, so splitting the line yields exactly 59 elements
        // and none of them is empty.
        csv += maximumTilt;
        Thread.CurrentThread.CurrentCulture = currentCulture;

        return csv;
    }

    /// <summary>
    /// The line is split only on commas, and the number of parts is not checked. A line with fewer
    /// values makes flo throw once it runs past the end, after the earlier fields have already been
    /// overwritten. Extra values at the end are ignored.
    /// </summary>
    public void FromCSV(string raw)
    {
        var split = raw.Split(',');
        health = int.Parse(split[0]);
        // This reset lets FromCSV be called more than once on the same object; otherwise the
        // cursor would continue from the end of the previous read.
        csvIndex = 1;

        // Each flo call takes the next element, so this sequence must match ToCSV line for line.
        // Inserting or moving a field in only one of the two methods shifts every later value into
        // the wrong field.
        defaultTangage = flo(split);
        tangageRotationSpeed = flo(split);
        rotorDiameter = flo(split);
        forwardSpeedMax = flo(split);
        backwardSpeedMax = flo(split);
        upwardSpeedMax = flo(split);
        downwardSpeedMax = flo(split);
        rotorForwardAcceleration = flo(split);
        rotorBackwardAcceleration = flo(split);
        rotorUpwardAcceleration = flo(split);
        rotorDownwardAcceleration = flo(split);
        rotorVerticalDecceleration = flo(split);
        rotorHorizontalDecceleration = flo(split);
        inertiaDecrease = flo(split);
        inertiaDecreaseAngle = flo(split);
        inertiaDecreaseRotor = flo(split);
        inertiaRedistributionFree = flo(split);
        inertiaRedistributionRotor = flo(split);
        inertiaRedistributionStrafe = flo(split);
        cargoSpeedDropPercent = flo(split);
        cargoInertiaIncreasePercent = flo(split);
        angleTangageForward = flo(split);
        angleTangageBackward = flo(split);
        tangageForwardAcceleration = flo(split);
        tangageBackwardAcceleration = flo(split);
        angleTangageDownSlip = flo(split);
        angleTangageUpSlip = flo(split);
        tangageDownAcceleration = flo(split);
        tangageDownAccelerationBackward = flo(split);
        tangageDownSpeedMax = flo(split);
        tangageAdditionalVerticalMinimalSpeed = flo(split);
        tangageAdditionalVerticalAngle = flo(split);
        tangageAdditionalVerticalLoss = flo(split);
        tangageAdditionalVerticalAcceleration = flo(split);
        tangageAdditionalVerticalMax = flo(split);
        tangageAngleDown = flo(split);
        tangageAngleIdeal = flo(split);
        tangageAngleSpeedDrop = flo(split);
        tangageAngleUp = flo(split);
        strafeAcceleration = flo(split);
        strafeMaxSpeed = flo(split);
        strafeMaxTilt = flo(split);
        strafeTiltAcceleration = flo(split);
        strafeTiltAccelerationCoef = flo(split);
        strafeSpeedBorder = flo(split);
        strafeAccelerationStatic = flo(split);
        strafeMaxSpeedStatic = flo(split);
        strafeMaxTiltStatic = flo(split);
        strafeTiltAccelerationStatic = flo(split);
        strafeTiltAccelerationCoefStatic = flo(split);
        yawSpeedFull = flo(split);
        yawSpeedMin = flo(split);
        yawTilt = flo(split);
        yawTiltAddWhenMaxSpeed = flo(split);
        yawTiltAcceleration = flo(split);
        yawTiltDecceleration = flo(split);
        yawTiltAdditional = flo(split);
        maximumTilt = flo(split);
    }

    /// <summary>
    /// Parses with the invariant culture to match ToCSV's formatting, so "8.5" reads as 8.5
    /// whatever the thread culture is. Text that is not numeric throws FormatException.
    /// </summary>
    float flo(string[] split)
    {
        var val = float.Parse(split[csvIndex], CultureInfo.InvariantCulture);
        // The cursor advances only after a successful parse, so after an exception csvIndex still
        // points at the element that failed.
        csvIndex++;
        return val;
    }
}
