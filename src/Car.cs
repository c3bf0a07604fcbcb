/*
 * Holds one car's physical stats, looked up by brand index from parallel static tables, plus the
 * throttle cap the AI drives with. The default constructor picks a random brand from 1 to 6 and a
 * cap between 0.99 and 1.0. The static helpers check whether the configured car is locked or
 * available, and turn table values into coarse strength labels.
 */
using System;
using UnityEngine;

public enum CarBrand { DEFAULT = 0, Beetle, Pickup, Trolley, Truck, Pod, Interceptor }

public class Car {
    /// <summary>
    /// Index 0 is the DEFAULT brand with zeros, and indexes 1 to 6 follow the CarBrand order. A new
    /// brand therefore needs an entry in all four tables.
    /// </summary>
    public static float[] ENGINE = { 0, 11000, 33000, 105000, 35700, 15000, 43500 };
    public static float[] MASS = { 0, 1000, 2800, 10000, 3000, 1200, 3500 };
    public static float[] TOP_SPEED = { 0, 14.0f, 14.75f, 13.0f, 15.25f, 15.75f, 15.50f };
    public static float[] GRIP = { 0, 1f, 1.2f, 1.3f, 0.85f, 0.7f, 0.8f };

    private const float HARD_AI_CAR_WEAKER_FACTOR = 0.01f;

    public const float EASY_AI_CAR_WEAKER_MOD = 0.05f;

    public CarBrand brand;
    public float maxThrottle;

    public float enginePower;
    public float mass;
    public float topSpeed;
    public float grip;

    public Car()
    {
        // Random.Range with int arguments excludes the maximum, so 7 yields brands 1 to 6 and
        // never DEFAULT.
        brand = (CarBrand)UnityEngine.Random.Range(1, 7);
        maxThrottle = 0.99f + UnityEngine.Random.value * HARD_AI_CAR_WEAKER_FACTOR;

        enginePower = ENGINE[(int)brand];
        mass = MASS[(int)brand];
        topSpeed = TOP_SPEED[(int)brand];
        grip = GRIP[(int)brand];
    }

    public Car(CarBrand b, float mT)
    {
        brand = b;
        maxThrottle = mT;

        enginePower = ENGINE[(int)brand];
        mass = MASS[(int)brand];
        topSpeed = TOP_SPEED[(int)brand];
        grip = GRIP[(int)brand];
    }

    public static bool isLocked(CurrentConfig cc)
    {
        if (cc.car == CarBrand.Interceptor && !cc.achievements.isUnlocked(Achievement.win_tournament))
            return true;
        return false;
    }

    public static bool isAvailable(CurrentConfig cc)
    {
        if (cc.car == CarBrand.Beetle 
            || cc.car == CarBrand.Pickup
            || CurrentConfig.BUILD_TYPE == BuildType.Full)
            return true;
        return false;
    }

    public static string getPowerProperty(CarBrand brand)
    {
        // The thresholds are strict, so a power of exactly 50000 is Medium. With this table,
        // Trolley (105000) is the only Strong brand.
        float power = ENGINE[(int)brand];
        if (power > 50000)
        {
            return "Strong";
        }
        else if (power > 30000)
        {
            return "Medium";
        }
        else
        {
            return "Weak";
        }
    }

    public static string getMassProperty(CarBrand brand)
    {
        float mass = MASS[(int)brand];
        if (mass > 5000)
        {
            return "V.Heavy";
        }
        else if (mass > 2000)
        {
            return "Heavy";
        }
        else
        {
            return "Light";
        }
    }

    public static string getGripProperty(CarBrand brand)
    {
        float grip = GRIP[(int)brand];
        if (grip > 1)
        {
            return "Strong";
        }
        else if (grip > 0.8f)
        {
            return "Medium";
        }
        else
        {
            return "Weak";
        }
    }

    public static string getTopSpeedProperty(CarBrand brand)
    {
        float topSpeed = TOP_SPEED[(int)brand];
        //max ever 15.75f
        if (topSpeed > 15.3f)
        {
            return "V.Fast";
        }
        else if (topSpeed > 14.5)
        {
            return "Fast";
        }
        else
        {
            return "Slow";
        }
    }

    public override string ToString()
    {
        // Writes the brand number and throttle cap separated by a semicolon, for example 2;0.995
        // for a Pickup.
        return ((int)brand).ToString() + ";" + maxThrottle;
    }
}
