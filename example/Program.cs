using System;
using TEDS;

// Decodes the TEDS memory buffer given as one hex string, e.g. dotnet run --project example -- 0000...
TEDSDriver teds = TEDSDriver.ResolverTEDSData(Convert.FromHexString(args[0]));

Console.WriteLine("ManufacturerID: " + teds.BasicTeds.ManufacturerID);
Console.WriteLine("ModelNumber: " + teds.BasicTeds.ModelNumber);
Console.WriteLine("VersionLetter: " + teds.BasicTeds.VersionLetter);
Console.WriteLine("VersionNumber: " + teds.BasicTeds.VersionNumber);
Console.WriteLine("SerialNumber: " + teds.BasicTeds.SerialNumber);
Console.WriteLine("Sensibility: " + teds.Sensibility);
Console.WriteLine("Unit: " + teds.Unit);
