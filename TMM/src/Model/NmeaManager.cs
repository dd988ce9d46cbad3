/*
 * Configures which NMEA sentences the connected GNSS sensor sends on a given device port. The
 * sensor interface is created once, in the constructor, and only if TPSDKHelper reports a
 * connection at that moment; otherwise it stays null and later apply requests return without a
 * message. Apply checks the connection, copies the ten output rates from NmeaSettings into a fresh
 * settings object for the port, and starts an asynchronous configure call whose callback finishes
 * it. Failures while starting are reported by Apply and failures while finishing by
 * OnNmeaOutputCompleted, each as a log entry and a long alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMM.Model.Data;
using Brimeto.Ssi.Interfaces.Gnss.NMEAOutput;
using Xamarin.Forms;

namespace TMM.Model
{
    public class NmeaManager
    {
        private readonly TMM.TPSDKHelper TPSDKHelper;
        private ISsiNmeaOutputBeta interfaceToSensor;

        public NmeaManager(TMM.TPSDKHelper TPSDKHelper)
        {
            this.TPSDKHelper = TPSDKHelper;
            if (Connected())
            {
                interfaceToSensor = TPSDKHelper.CreateNmeaOutputInterface();
            }
        }

        public void Apply(NmeaDevicePort nmeaDevicePort, NmeaSettings nmeaSettings)
        {
            try
            {
                // When disconnected, the user gets an alert naming the current instrument type and
                // nothing is sent to the sensor.
                if (false == Connected())
                {
                    var sursName = DependencyService.Get<Settings>().CurrentInstrumentType;
                    DependencyService.Get<IMessage>().LongAlert($"Failed to set NMEA Output. Please connect to {sursName} first.");
                    return;
                }
                ApplyNmeaSettingsAsync(nmeaDevicePort, nmeaSettings);
            }
            catch (Exception ex)
            {
                LOG.E($"failed to set NMEA Output: " + ex);
                DependencyService.Get<IMessage>().LongAlert("Failed to set NMEA Output.");
            }
        }

        public List<NmeaDevicePort> SupportedNmeaDevicePorts()
        {
            // Returns an empty list when disconnected, when no interface was created, or when the
            // sensor returns no list.
            return Connected()
                ? interfaceToSensor?.ListSupportedNmeaDevicePort()?.ToList() ?? new List<NmeaDevicePort>()
                : new List<NmeaDevicePort>();
        }

        public bool Connected()
        {
            return TPSDKHelper.Connected();
        }

        private void ApplyNmeaSettingsAsync(NmeaDevicePort nmeaDevicePort, NmeaSettings nmeaSettings)
        {
            if (interfaceToSensor == null) return;
            var currentSettings = interfaceToSensor.CreateNmeaOutputSettings(nmeaDevicePort);
            currentSettings.GGAOutputRate = nmeaSettings.GGAOutputRate;
            currentSettings.GGKOutputRate = nmeaSettings.GGKOutputRate;
            currentSettings.GLLOutputRate = nmeaSettings.GLLOutputRate;
            currentSettings.GNSOutputRate = nmeaSettings.GNSOutputRate;
            currentSettings.GSAOutputRate = nmeaSettings.GSAOutputRate;
            currentSettings.GSTOutputRate = nmeaSettings.GSTOutputRate;
            currentSettings.GSVOutputRate = nmeaSettings.GSVOutputRate;
            currentSettings.RMCOutputRate = nmeaSettings.RMCOutputRate;
            currentSettings.VTGOutputRate = nmeaSettings.VTGOutputRate;
            currentSettings.ZDAOutputRate = nmeaSettings.ZDAOutputRate;
            currentSettings.DevicePort = nmeaDevicePort;
            // Returns without waiting; the outcome arrives later through OnNmeaOutputCompleted.
            interfaceToSensor.BeginConfigureNmeaOutput(currentSettings, OnNmeaOutputCompleted);
        }

        private void OnNmeaOutputCompleted(IAsyncResult ar)
        {
            try
            {
                // EndConfigureNmeaOutput surfaces any error from the configure call here, where it
                // is caught and shown to the user.
                interfaceToSensor.EndConfigureNmeaOutput(ar);
            }
            catch (Exception ex)
            {
                LOG.E($"failed to set NMEA Output: " + ex);
                DependencyService.Get<IMessage>().LongAlert("Failed to set NMEA Output.");
            }
        }
    }
}
