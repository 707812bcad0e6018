/*
 * Lists calibration error results: NoError is zero and so is the default value, and the other
 * three members each name a failure reason.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.UControls;
using InstrumentManager.Windows;
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Win32;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace InstrumentManager.ViewModels
{
    public enum CalibErrors { NoError, PointsFull, PointAlreadyExists, ModbusRefused}
}
