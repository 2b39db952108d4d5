/*
 * Computes one month of boiler-side energy into MonthlyResults: delivered heat, used heat
 * including generation or exchanger loss, heat released into the boiler room, and auxiliary
 * electricity. ComputeConsumption reads QHdTub, QhVf and PartRH from results and writes QBlDel,
 * QHdHt, QHwDkBo, QBlUse and QBlLoss. ComputeElectricity later reads QBlUse, so it must run after
 * ComputeConsumption for the same month. Only the first boiler and the first heat distribution are
 * consulted, and Electric heat supply skips the calculation.
 */
using BeCalc.Climate;
using BeCalc.Enums;
using BeCalc.Model;
using BeCalc.Results;

namespace BeCalc.Calculation;

/// <summary>
/// Boiler (Panna) consumption calculation.
///
/// Central boiler (HeatSupply=Boiler):
///   QBlDel = QHdHt + QHwDkBo
///   QBlUse = QBlDel + boiler loss
///
/// District heat (HeatSupply=DistrictHeat):
///   QBlUse = QBlDel + exchanger loss
///
/// Electric heating (HeatSupply=Electric):
///   No boiler consumption or electricity.
/// </summary>
public static class BoilerCalc
{
    /// <summary>
    /// Threshold below which a divisor or temperature difference is treated as zero, guarding the
    /// divisions below.
    /// </summary>
    private const double Delta = 1e-6;
    private const double PartBoil = 0.3;
    private const double PartExch = 0.3;
    /// <summary>
    /// Caps the heat released into the boiler room at 10% of the average heating power
    /// qhdWtUsedelDC3 (see the qh37 and qh46 limits).
    /// </summary>
    private const double MaxHeatFrac = 0.1;

    /// <summary>
    /// Computes QBlDel and QBlUse for one month.
    /// qhRem/qwRem are heat-only remainders (PART fields: HtStrRem fraction).
    /// </summary>
    public static void ComputeConsumption(Be05Model model, ClimateData climate,
        int m, MonthlyResults results, double qhRem, double qwRem)
    {
        var b = model.Building;

        // Electric heating → no boiler consumption
        if (b.HeatSupply == HeatSupplyType.Electric)
            return;

        // QBlDel = QHdHt + QHwDkBo (always the boiler-side heat demand)
        double qblDel = qhRem + qwRem;
        // QBlDel holds demand before any generation loss; QBlUse later adds the loss on top.
        results.QBlDel[m] = qblDel;
        results.QHdHt[m] = qhRem;
        results.QHwDkBo[m] = qwRem;

        // Operating fraction for heating: 1 when distribution or ventilation heating demand exists
        // this month, otherwise PartRH.
        double partHT = PartHT(model, results, m);

        // Compute DELOV (fraction of DHW office part)
        double delov = 0;
        double tvdobMax = 0;
        var dhw = model.DhwSystem;
        if (dhw != null)
        {
            // DHW tanks contribute to delov by mode: DhwA adds nothing, DhwS adds partHT ×
            // DhwPart, others the full DhwPart. Example: two tanks of DhwPart 0.5, one DhwS with
            // partHT 0.4 and one DhwN, give delov = 0.2 + 0.5 = 0.7. tvdobMax is the
            // DhwPart-weighted outlet temperature.
            foreach (var tank in dhw.Tanks)
            {
                double dbovP = tank.DhwPart;
                tvdobMax += dbovP * tank.OutletTemp;
                if (tank.ElHeat != ElHeatMode.DhwA)
                {
                    if (tank.ElHeat == ElHeatMode.DhwS)
                        delov += partHT * dbovP;
                    else
                        delov += 1.0 * dbovP;
                }
            }
        }
        else
            tvdobMax = 80;

        // District exchanger overrides DELOV
        var dist = model.DistrictExchanger;
        if (dhw == null) tvdobMax = 80;
        // pvbDel is the larger of the heating and DHW operating fractions; pdbDel uses it only
        // when the district exchanger also serves DHW.
        double pvbDel = Math.Max(partHT, delov);
        double pdbDel = dist != null && dist.Dhw ? pvbDel : partHT;

        // The demands below turn kWh/m² per month into average power in W/m² over the operating
        // hours: qhRem 5, partHT 1 and 720 h give 1000 × 5 / 720 ≈ 6.94.
        double hoursInMonth = climate.HoursIn(m);

        // QHdWtUsedelDC3: heat demand per unit area for heating
        double qhdWtUsedelDC3 = partHT > Delta
            ? 1000.0 * qhRem / (partHT * hoursInMonth) : 0;
        // QHwDupdelDC3: hot water demand per unit area
        double qhwDupdelDC3 = delov > Delta
            ? 1000.0 * qwRem / (delov * hoursInMonth) : 0;

        double tue = climate.OutdoorTempAt(m);
        double toh = b.HeatingSetpoint;

        // TVFAMB: ambient temperature around the boiler
        double panbe = model.Boilers.Count > 0 ? model.Boilers[0].BFactor : 0;
        // Ambient temperature interpolates by BFactor between the setpoint (BFactor 0) and outdoor
        // air (BFactor 1); BFactor 0.5, −5 °C and 21 °C give 8 °C.
        double tvfAmb = panbe * tue + (1 - panbe) * toh;
        double tvfAmbp = dist != null
            ? dist.BFactor * tue + (1 - dist.BFactor) * toh : toh;

        double tfhtTub = TFHtTub(model, climate, m);
        double tpmh = model.Boilers.Count > 0
            ? model.Boilers[0].MinBoilTemp : 0;

        // TPMHTUB: MBT — highest of boiler min and TFHtTub
        double tpmhTub = tpmh > tfhtTub ? tpmh : tfhtTub;
        double tpmhep = dist != null && dist.MinTemp > tfhtTub
            ? dist.MinTemp : tfhtTub;

        // Without a DHW system the DHW temperature falls back to 80.
        double tvdob = model.DhwSystem != null ? tvdobMax : 80;

        // TVF: retained boiler temperature (weighted mix with DHW temperature)
        double tvf = tpmh > tvfAmb
            ? 0.3 * tvdob + 0.7 * tpmh
            : 0.3 * tvdob + 0.7 * tvfAmb;
        // Variants ending in "p" or "ep" repeat the boiler temperatures with the exchanger's
        // BFactor and MinTemp; with no exchanger they reduce to the setpoint and tfhtTub.
        double tvfep = dist != null && dist.MinTemp > tvfAmbp
            ? 0.3 * tvdob + 0.7 * dist.MinTemp
            : 0.3 * tvdob + 0.7 * tvfAmbp;

        double tvgzbTub = pvbDel > 0
            ? 0.3 * tvdob + 0.7 * tpmhTub : tpmhTub;
        double tvgzbTubep = dist != null && dist.Dhw && pvbDel > 0
            ? 0.3 * tvdob + 0.7 * tpmhep : tpmhep;

        // Mean exchanger temperature: the pdbDel share runs at operating temperatures weighted by
        // the heating, DHW-only and idle fractions, and the rest sits at ambient.
        double tvg = pdbDel * (partHT * tvgzbTubep
                              + (pvbDel - partHT) * tvfep
                              + (1 - pvbDel) * tpmhep)
                   + (1 - pdbDel) * tvfAmbp;

        // ── Boiler-specific calculations (SJ_KZ1/2) ──
        double xq37 = 0, xq41 = 0;
        // Without Boiler supply or a boiler, xq37 and xq41 stay 0.
        if (b.HeatSupply == HeatSupplyType.Boiler && model.Boilers.Count > 0)
        {
            var boiler = model.Boilers[0];

            // Thermal efficiencies from heat demand
            double qh11 = boiler.NomEff > Delta
                ? qhdWtUsedelDC3 / boiler.NomEff : 0;
            // qh11 and qh13 are heating and DHW power divided by NomEff, compared below with the
            // FullLoad, PartLoad and StbLoad points.
            double qh13 = boiler.NomEff > Delta
                ? qhwDupdelDC3 / boiler.NomEff : 0;
            double qh12 = qh13 > 0 && boiler.PartDhw > Delta
                ? qh13 / boiler.PartDhw : qh13;

            // Gross efficiencies
            double qh14 = boiler.FullNgn + boiler.FullFcor * (boiler.FullTgn - tpmhTub);
            // Full- and part-load efficiencies are corrected linearly for the gap between test
            // temperature and tpmhTub, then qh16 and qh17 become loss NomEff·(1−η)/η; η 0.9 and
            // NomEff 10 give 1.11.
            double qh15 = boiler.PartNgn + boiler.PartFcor * (boiler.PartTgn - tpmhTub);
            double qh16 = qh14 > Delta ? boiler.NomEff * (1 - qh14) / qh14 : 0;
            double qh17 = qh15 > Delta ? boiler.NomEff * boiler.PartLoad * (1 - qh15) / qh15 : 0;
            double qh19 = tvgzbTub - tvfAmb;
            // Standby loss grows with the temperature rise over ambient to the power 1.25 relative
            // to StbDtgn, and is 0 when any factor is not positive.
            double qh18 = boiler.StbDtgn < Delta || boiler.NomEff < Delta || qh19 < Delta
                ? 0 : boiler.StbFrac * boiler.NomEff * Math.Pow(qh19 / boiler.StbDtgn, 1.25);

            // ETA_BL1 interpolation
            double qh20 = qh11 >= boiler.FullLoad ? qh16 * (qh11 / boiler.FullLoad) : 0;
            // Piecewise-linear loss over load: above FullLoad qh16 scales proportionally, between
            // breakpoints it interpolates, below StbLoad only standby loss applies. Example:
            // PartLoad 0.3, FullLoad 1 and qh11 0.65 land halfway between qh17 and qh16.
            if (qh11 < boiler.FullLoad && qh11 >= boiler.PartLoad)
                qh20 += (qh11 - boiler.PartLoad) / (boiler.FullLoad - boiler.PartLoad) * (qh16 - qh17) + qh17;
            if (qh11 < boiler.PartLoad && qh11 >= boiler.StbLoad)
                qh20 += (qh11 - boiler.StbLoad) / (boiler.PartLoad - boiler.StbLoad) * (qh17 - qh18) + qh18;
            if (qh11 < boiler.StbLoad)
                qh20 += qh18;

            double qh21 = pvbDel * qh20;
            double qh22 = boiler.StbRgn * qh18;
            double qh23 = pvbDel * qh22;

            // FULL / PART gross efficiencies for DHW (ETA_DV1)
            double qh24 = boiler.FullNgn + boiler.FullFcor * (boiler.FullTgn - tvdob);
            // DHW losses use the DHW temperature instead of tpmhTub, and qh28 blends full-load and
            // standby loss by qh12.
            double qh25 = qh24 > Delta ? boiler.NomEff * (1 - qh24) / qh24 : 0;
            double qh27 = tvf - tvfAmb;
            double qh26 = boiler.StbDtgn < Delta || boiler.NomEff < Delta || qh27 < Delta
                ? 0 : boiler.NomEff * boiler.StbFrac * Math.Pow(qh27 / boiler.StbDtgn, 1.25);

            // ETA_DV1 blend: qh12*FULL + (1-qh12)*PART
            double qh28 = qh12 * qh25 + (1 - qh12) * qh26;
            double qh29 = pvbDel * qh28;
            double qh30 = boiler.StbRgn * qh26;
            double qh31 = pvbDel * qh30;

            // Weighted losses
            double qh34 = qblDel > Delta ? (qh21 * qhRem + qh29 * qwRem) / qblDel : 0;
            // Heating and DHW losses are weighted by their share of qblDel, so the result is 0
            // when nothing is delivered.
            double qh35 = qblDel > Delta ? (qh23 * qhRem + qh31 * qwRem) / qblDel : 0;

            // QHSKBOUT (loss to boiler room)
            double qh36 = boiler.StbRgn * (1 - boiler.BFactor) * qh35;
            // Boiler-room heat release is the smaller of the recoverable standby part and the
            // MaxHeatFrac cap.
            double qh37 = MaxHeatFrac * qhdWtUsedelDC3;
            if (qh36 < qh37) qh37 = qh36;

            // Boiler loss in kWh/m²
            xq37 = qh34 * hoursInMonth / 1000.0;
            // xq37 is converted to kWh/m² here, while xq41 stays in W/m² until the QBlLoss
            // conversion.
            xq41 = qh37;
        }

        // ── District heat calculations (SJ_FJV2) ──
        double xq39 = 0, xq43 = 0;
        if (dist != null)
        {
            // Exchanger loss in W/m² from HeatLoss times the temperature rise over its ambient;
            // the next line turns it into kWh/m² for the month.
            double qh44 = dist.HeatLoss * (tvg - tvfAmbp) / 1000.0;
            xq39 = hoursInMonth * qh44 / 1000.0; // kWh/m²
            double qh45 = (1 - dist.BFactor) * qh44;
            double qh46 = MaxHeatFrac * qhdWtUsedelDC3;
            if (qh45 < qh46) qh46 = qh45;
            xq43 = qh46;
        }

        // ── QBLUSE: total boiler heat demand ──
        double xq40;
        if (b.HeatSupply == HeatSupplyType.Boiler)
            xq40 = xq37;
        else if (b.HeatSupply == HeatSupplyType.DistrictHeat)
            xq40 = xq39;
        else
            xq40 = 0;
        // Only Boiler and DistrictHeat supplies add a loss; any other supply gives QBlUse equal to
        // QBlDel.
        results.QBlUse[m] = qblDel + xq40;

        // ── QBLLOSS: energy dissipated in boiler room ──
        double xq42;
        if (b.HeatSupply == HeatSupplyType.Boiler)
            xq42 = xq41;
        else if (b.HeatSupply == HeatSupplyType.DistrictHeat)
            xq42 = xq43;
        else
            xq42 = 0;
        results.QBlLoss[m] = hoursInMonth * xq42 / 1000.0; // kWh/m²
    }

    /// <summary>
    /// Electricity used/generated by boiler per month.
    /// </summary>
    public static void ComputeElectricity(Be05Model model, ClimateData climate,
        int m, MonthlyResults results, double partRH = 1.0)
    {
        // Reset defaults — will be overwritten by Central/DH paths below
        results.QBlBurn[m] = 0;
        // Both outputs are zeroed first so an Electric month leaves zeros rather than earlier
        // values.
        results.QBlAuto[m] = 0;

        if (model.Building.HeatSupply == HeatSupplyType.Electric)
            return; // zeros already set

        double hoursInMonth = climate.HoursIn(m);

        // Standby automatics power converted via HoursInMonth/1000
        double autoStbBoiler = model.Boilers.Count > 0
            ? model.Boilers[0].AutoStb * hoursInMonth / 1000.0 : 0;
        double autoStbDist = model.DistrictExchanger != null
            ? model.DistrictExchanger.AutoStb * hoursInMonth / 1000.0 : 0;
        // Standby automation energy is taken from the boiler or the exchanger according to supply
        // type; other supplies give 0.
        double qblAuto = model.Building.HeatSupply == HeatSupplyType.Boiler ? autoStbBoiler : model.Building.HeatSupply == HeatSupplyType.DistrictHeat ? autoStbDist : 0;
        results.QBlAuto[m] = qblAuto / 1000.0; // kWh/m²

        if (model.Building.HeatSupply == HeatSupplyType.Boiler
            && model.Boilers.Count > 0)
        {
            var boiler = model.Boilers[0];
            double nomEff = boiler.NomEff;
            // Burner fan energy scales QBlUse / NomEff by FanEff, so ComputeConsumption must
            // already have filled QBlUse for month m.
            double numerator = results.QBlUse[m];
            double denominator = nomEff > Delta ? 1000.0 * numerator / nomEff : 0;
            // Fan energy: W/(rated power) × burner kWh
            double qblBurn = denominator * boiler.FanEff / 1000.0;
            results.QBlBurn[m] = qblBurn / 1000.0; // kWh/m²
        }
    }

    // ── Shared helpers ──

    private static double PartHT(Be05Model model, MonthlyResults results, int m)
    {
        double qhdTub = results.QHdTub[m];
        double qhVf = results.QhVf[m];
        if (qhdTub > Delta || qhVf > Delta)
            return 1.0;
        return results.PartRH[m];
    }

    private static double TFHtTub(Be05Model model, ClimateData climate, int m)
    {
        double toh = model.Building.HeatingSetpoint;
        double tfht = toh;
        if (model.HeatDistributions.Count > 0)
        {
            var dist = model.HeatDistributions[0];
            double fracHdOut = HeatDistributionCalc.FracHDout(model.Building, climate, m);
            double scaledInletTemp = toh + fracHdOut * (dist.InletTemp - toh);
            // Supply temperature scales InletTemp toward the setpoint by FracHDout and adds a 5 K
            // margin, never below setpoint + 5. Example: 21 °C setpoint, InletTemp 61 and fraction
            // 0.5 give 41 + 5 = 46 °C; a district exchanger's MinTemp can raise it further.
            tfht = scaledInletTemp > toh ? scaledInletTemp + 5 : toh + 5;
        }
        if ((model.Building.HeatSupply == HeatSupplyType.DistrictHeat)
            && model.DistrictExchanger is { } exchanger)
        {
            if (exchanger.MinTemp > tfht) tfht = exchanger.MinTemp;
        }
        return tfht;
    }
}
