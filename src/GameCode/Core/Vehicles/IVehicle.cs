namespace JalroRen.Vehicles
{
    /// <summary>A vehicle registered with the VehicleManager, which passes game events to each.</summary>
    public interface IVehicle
    {
        public bool SendEvent(Enums.Event events, object ob);
    }
}
