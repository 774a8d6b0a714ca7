/*
 * Reads a TEDS buffer from one hex command-line argument and decodes it with ResolverTEDSData. It
 * prints the basic fields, sensitivity, unit and template ID, then each select of the template and
 * the template's own properties. PrintSelect and PrintProperties work together: each select prints
 * its case and properties, then recurses into its inner select.
 */
using System;
using System.Collections.Generic;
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
Console.WriteLine("TemplateID: " + teds.Template.TemplateID);
foreach (Select select in teds.Template.Selects)
{
    PrintSelect(select);
}
PrintProperties(teds.Template.Properties);

static void PrintSelect(Select select)
{
    Console.WriteLine(select.Description + ": " + select.Case);
    PrintProperties(select.Properties);
    // The recursion stops at the first select whose InnerSelect is null, so a chain of any depth
    // is printed in order.
    if (select.InnerSelect != null)
    {
        PrintSelect(select.InnerSelect);
    }
}

static void PrintProperties(List<Property> properties)
{
    // A null property list is treated as empty, so nothing is printed for it and no exception is
    // thrown.
    foreach (Property property in properties ?? new List<Property>())
    {
        Console.WriteLine(property.Name + ": " + property.Value + " " + property.Units);
    }
}
