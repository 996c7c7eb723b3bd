using System;

namespace Dashboard.Contexto.Models
{
    // The telemetry families (HRO, HROA1, HROA2, HROM, RO, ROA1, ROA2, ROM) share one shape: a vehicle's and driver's
    // kilometres and minutes in one hour of an operation (tables Telemetria<family>) ...
    public abstract class RegistroTelemetria
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public int OPERACAO { get; set; }
        public string VEICULO { get; set; }
        public int MOTORISTA { get; set; }
        public DateTime DATA_HORA { get; set; }
        public decimal KM { get; set; }
        public int MINUTOS { get; set; }
    }

    // ... and the alarms raised in that hour, ALARME being a DescricaoAlarmesOperacao (tables Alarmes<family>Telemetria).
    public abstract class AlarmeTelemetria
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string VEICULO { get; set; }
        public int MOTORISTA { get; set; }
        public DateTime DATA_HORA { get; set; }
        public int ALARME { get; set; }
        public int QUANTIDADE { get; set; }
    }

    public class TelemetriaHro : RegistroTelemetria { }
    public class TelemetriaHroa1 : RegistroTelemetria { }
    public class TelemetriaHroa2 : RegistroTelemetria { }
    public class TelemetriaHrom : RegistroTelemetria { }
    public class TelemetriaRo : RegistroTelemetria { }
    public class TelemetriaRoa1 : RegistroTelemetria { }
    public class TelemetriaRoa2 : RegistroTelemetria { }
    public class TelemetriaRom : RegistroTelemetria { }
    public class AlarmesHroTelemetria : AlarmeTelemetria { }
    public class AlarmesHroa1Telemetria : AlarmeTelemetria { }
    public class AlarmesHroa2Telemetria : AlarmeTelemetria { }
    public class AlarmesHromTelemetria : AlarmeTelemetria { }
    public class AlarmesRoTelemetria : AlarmeTelemetria { }
    public class AlarmesRoa1Telemetria : AlarmeTelemetria { }
    public class AlarmesRoa2Telemetria : AlarmeTelemetria { }
    public class AlarmesRomTelemetria : AlarmeTelemetria { }
}
