// Stands in for the game's natives: each answers from the stand-in's world.
using System;
using System.Linq;

namespace GTA.Native
{
    /// <summary>
    /// Only these five natives answer here, and any other hash throws NotSupportedException,
    /// whereas the real Function.Call passes any native hash to the game; DRAW_RECT is recorded in
    /// Drawn.Rects, not drawn.
    /// </summary>
    public enum Hash
    {
        GET_PED_SOURCE_OF_DEATH,
        IS_ENTITY_A_VEHICLE,
        GET_PED_IN_VEHICLE_SEAT,
        HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY,
        DRAW_RECT,
    }

    public class InputArgument
    {
        internal readonly object Value;

        private InputArgument(object value) => Value = value;

        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
    }

    public static class Function
    {
        public static void Call(Hash hash, params InputArgument[] arguments) => Call<object>(hash, arguments);

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object[] values = arguments.Select(a => a.Value).ToArray();
            Entity entity = values.Length > 0 && values[0] is int handle ? World.Find(handle) : null;
            switch (hash)
            {
                case Hash.GET_PED_SOURCE_OF_DEATH:
                    return (T)(object)(entity as Ped)?.Killer;
                case Hash.IS_ENTITY_A_VEHICLE:
                    return (T)(object)(entity is Vehicle);
                case Hash.GET_PED_IN_VEHICLE_SEAT:
                    Ped driver = (int)values[1] == -1 ? (entity as Vehicle)?.Driver : null;
                    return (T)(object)(driver?.Handle ?? 0);
                case Hash.HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY:
                    return (T)(object)((entity as Ped)?.HurtBy.Contains((int)values[1]) == true);
                case Hash.DRAW_RECT:
                    Drawn.Rects.Add(values);
                    return default(T);
            }
            throw new NotSupportedException(hash.ToString());
        }
    }
}
