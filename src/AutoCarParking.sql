CREATE TABLE Driver (
    DriverName nvarchar(100),
    Dob date,
    PersonalCode nvarchar(50) NOT NULL PRIMARY KEY,
    Email nvarchar(100),
    PhoneNumber nvarchar(50),
    Address nvarchar(200)
);

CREATE TABLE Car (
    CarNumberPlate nvarchar(20) NOT NULL PRIMARY KEY,
    Type nvarchar(50),
    IsPriority bit,
    PersonalCode nvarchar(50),
    PaymentDate datetime,
    IsPaid bit
);

CREATE TABLE History (
    CarNumberPlate nvarchar(20),
    Date date
);
