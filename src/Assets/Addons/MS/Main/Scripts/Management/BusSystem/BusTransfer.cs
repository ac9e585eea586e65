/*
 * Holds one bus trip request: the plane, the parking spot, how many to carry, and whether the trip
 * loads in or out. All four values are set once in the constructor and only read through getters
 * afterwards.
 */
using JalroRen.Airport;

public class BusTransfer
{
    private ParkingSpot parkingSpot;
    private Plane plane;
    private int amount;
    private bool loadIn;

    public ParkingSpot GetParkingSpot()
    {
        return parkingSpot;
    }
    
    public Plane GetPlane()
    {
        return plane;
    }

    public bool GetLoadIn()
    {
        return loadIn;
    }

    public int GetAmount()
    {
        return amount;
    }
    
    public BusTransfer(Plane plane, ParkingSpot parkingSpot, int amount, bool loadIn)
    {
        this.plane = plane;
        this.parkingSpot = parkingSpot;
        this.amount = amount;
        this.loadIn = loadIn;
    }
}
